/*
 * Command group that reads and writes the device's WifiSettingsDTO block, with each call reporting
 * success through its boolean result.
 */
using Zalvimex.Modbus.Shared.Models.DTOs.ExtendedIdentificationAtInterface;

namespace Zalvimex.Modbus.Shared.Interfaces.AtInterfaces
{
    public interface IExtendedIdentificationAtInterface : IAtInterface
    {
        bool ReadWifiSettings(out WifiSettingsDTO wifiSettings);

        bool WriteWifiSettings(WifiSettingsDTO wifiSettings);
    }
}
