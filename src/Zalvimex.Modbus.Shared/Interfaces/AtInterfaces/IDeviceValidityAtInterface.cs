/*
 * Command group that sends validity dates to the device and reports success as a boolean.
 */
using Zalvimex.Modbus.Shared.Models.DTOs.DeviceValidityAtInterface;

namespace Zalvimex.Modbus.Shared.Interfaces.AtInterfaces
{
    public interface IDeviceValidityAtInterface : IAtInterface
    {
        bool SetValidityDate(DateValidityDto validityDates);
    }
}
