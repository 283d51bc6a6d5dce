/*
 * Event data for a device whose serial number changed, giving the protocol id and the old and new
 * serials.
 */
using System;

namespace Zalvimex.Modbus.Shared.Models.Events;

public class DeviceSerialNumberChangedEventArgs : EventArgs
{
    public required string ProtocolId { get; set; }
    public required string OldSerialNumber { get; set; }
    public required string NewSerialNumber { get; set; }
}
