/*
 * Pairs a heartbeat record with an IsAlive flag; nothing in this class computes the flag from the
 * timestamp.
 */
namespace HeartBeatAPI.Domain.Models.DTOs
{
    public class HeartBeatDTO
    {
        public BaseHeartBeatDTO HeartBeat { get; set; }
        public bool IsAlive { get; set; }
    }
}
