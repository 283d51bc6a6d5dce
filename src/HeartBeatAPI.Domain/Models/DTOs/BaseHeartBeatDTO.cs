/*
 * Carries a serial number together with the time of its latest heartbeat, as plain settable
 * properties.
 */
using System;

namespace HeartBeatAPI.Domain.Models.DTOs
{
    public class BaseHeartBeatDTO
    {
        public string SerialNumber { get; set; }
        public DateTime LastHeartBeat { get; set; }
    }
}
