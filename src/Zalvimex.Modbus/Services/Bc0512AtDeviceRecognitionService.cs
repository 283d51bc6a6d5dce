using Zalvimex.Common.Shared.Helpers;
using Zalvimex.Modbus.Shared.Interfaces.AtInterfaces;
using Zalvimex.Modbus.Shared.Interfaces.AtProtocol;

namespace Zalvimex.Modbus.Services;

/// <summary>
/// Recognises a BC512 on its RTS-driven bus: RTS is enabled for the probe and stays enabled when a
/// BC512 serial number answers.
/// </summary>
public class Bc0512AtDeviceRecognitionService : StandardAtDeviceRecognitionService
{
    public override int Priority => 1;

    public Bc0512AtDeviceRecognitionService(IStandardAtInterface standardItf, IIdentificationAtInterface identificationItf) : base(standardItf, identificationItf)
    {
    }

    public override bool Identify(IModbusAtProtocol protocol)
    {
        protocol.EnableRTS();
        if (base.Identify(protocol) && DevicesHelpers.IsBC512Device(SerialNumber))
        {
            return true;
        }
        protocol.DisableRTS();
        return false;
    }
}
