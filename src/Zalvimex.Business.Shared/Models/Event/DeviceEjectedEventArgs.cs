/*
 * Event data naming an ejected device by one string, which must be set at initialization.
 */
namespace Zalvimex.Business.Shared.Models.Event;

public class DeviceEjectedEventArgs : EventArgs
{
    public required string ProtocolIdOrSerialNumber { get; set; }
}
