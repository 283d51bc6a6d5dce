/*
 * Delegate type that maps a serial number to an IAtDevice instance.
 */
namespace Zalvimex.Modbus.Shared.Models
{
    public delegate IAtDevice AtDeviceServiceResolver(string serialNumber);
}
