/*
 * Recognizer that tries to identify a device over a protocol and exposes the serial number and
 * device information it holds, along with a Priority value.
 */
using Zalvimex.Modbus.Shared.Interfaces.AtProtocol;
using Zalvimex.Modbus.Shared.Models.DTOs.IdentificationAtInterface;

namespace Zalvimex.Modbus.Shared.Models
{
    public interface IAtDeviceRecognitionService
    {
        string SerialNumber { get; }

        DeviceInformationDTO DeviceInformation { get; }

        int Priority { get; }

        bool Identify(IModbusAtProtocol protocol);
    }
}
