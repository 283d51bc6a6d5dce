using Zalvimex.Common.Shared.Helpers;
using Zalvimex.Modbus.Shared.Interfaces.AtInterfaces;
using Zalvimex.Modbus.Shared.Interfaces.AtProtocol;

namespace Zalvimex.Modbus.Services;

/// <summary>
/// Recognises a trolley, which starts in its boot loader: the serial number is read without the
/// interface list, and only a trolley serial number is accepted.
/// </summary>
public class TrolleyAtDeviceRecognitionService : StandardAtDeviceRecognitionService
{
    public override int Priority => 2;

    public TrolleyAtDeviceRecognitionService(IStandardAtInterface standardItf, IIdentificationAtInterface identificationItf) : base(standardItf, identificationItf)
    {
    }

    public override bool Identify(IModbusAtProtocol protocol)
    {
        IdentificationItf.SetProtocol(protocol);
        return ReadIdentification() && (DevicesHelpers.IsDCBSTrolleyDevice(SerialNumber) || DevicesHelpers.IsDMOBTrolleyDevice(SerialNumber));
    }
}
