/*
 * Identification command group that returns device information, the serial number and uptime
 * statistics, and writes a new serial number. Every call reports success as a boolean.
 */
using Zalvimex.Modbus.Shared.Models.DTOs.IdentificationAtInterface;

namespace Zalvimex.Modbus.Shared.Interfaces.AtInterfaces
{
    public interface IIdentificationAtInterface : IAtInterface
    {
        bool GetDeviceInformation(out DeviceInformationDTO info);

        bool GetSerialNumber(out string serialNumber);

        bool WriteSerialNumber(string serialNumber);

        bool GetUptimeAndInChargeDuration(out DeviceStatisticsDTO deviceStatistics);
    }
}
