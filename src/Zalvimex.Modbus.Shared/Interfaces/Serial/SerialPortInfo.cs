/*
 * Immutable value holding a port name together with its vendor and product ids.
 */
namespace Zalvimex.Modbus.Shared.Interfaces.Serial;

public readonly record struct SerialPortInfo(string PortName, ushort VendorId, ushort ProductId);
