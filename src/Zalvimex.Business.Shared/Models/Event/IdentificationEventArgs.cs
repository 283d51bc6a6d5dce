/*
 * Event data for an identification step; only ProtocolId is required, and SerialNumber may be
 * null.
 */
namespace Zalvimex.Business.Shared.Models.Event
{
    public class IdentificationEventArgs : EventArgs
    {
        public required string ProtocolId { get; set; }
        public string? SerialNumber { get; set; }
        public bool IsSuccess { get; set; }
    }
}
