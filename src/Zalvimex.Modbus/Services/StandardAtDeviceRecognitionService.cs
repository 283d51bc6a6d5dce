/*
 * Identify binds both interfaces to the given protocol. It succeeds only when the standard
 * interface accepts the identification interface's compatibility code and a valid serial number is
 * read. Subclasses override Identify and Priority and reuse ReadIdentification. SerialNumber and
 * DeviceInformation keep the last successful read.
 */
using Zalvimex.Common.Shared.Helpers;
using Zalvimex.Modbus.Shared.Interfaces.AtInterfaces;
using Zalvimex.Modbus.Shared.Interfaces.AtProtocol;
using Zalvimex.Modbus.Shared.Models;
using Zalvimex.Modbus.Shared.Models.DTOs.IdentificationAtInterface;

namespace Zalvimex.Modbus.Services;

/// <summary>
/// Recognises a device that lists the identification interface, and reads its serial number and
/// identification block.
/// </summary>
public class StandardAtDeviceRecognitionService : IAtDeviceRecognitionService
{
    protected readonly IStandardAtInterface StandardItf;
    protected readonly IIdentificationAtInterface IdentificationItf;

    public string SerialNumber { get; protected set; } = string.Empty;
    public DeviceInformationDTO DeviceInformation { get; protected set; }
    public virtual int Priority => 0;

    public StandardAtDeviceRecognitionService(IStandardAtInterface standardItf, IIdentificationAtInterface identificationItf)
    {
        StandardItf = standardItf;
        IdentificationItf = identificationItf;
    }

    public virtual bool Identify(IModbusAtProtocol protocol)
    {
        StandardItf.SetProtocol(protocol);
        IdentificationItf.SetProtocol(protocol);
        // The && short-circuits, so the identification read, which talks to the device, runs only
        // after compatibility is confirmed.
        return StandardItf.IsCompatible(IdentificationItf.GetCompatibilityCode()) && ReadIdentification();
    }

    protected bool ReadIdentification()
    {
        // On failure both properties keep their previous values.
        if (!IdentificationItf.GetSerialNumber(out var serialNumber) || !DevicesHelpers.IsValidSerialNumber(serialNumber))
        {
            return false;
        }
        // The result of GetDeviceInformation is not checked, so whatever it returns is stored once
        // the serial number is valid.
        IdentificationItf.GetDeviceInformation(out var deviceInformation);
        SerialNumber = serialNumber;
        DeviceInformation = deviceInformation;
        return true;
    }
}
