/*
 * Base for device command groups that are bound to a protocol and report a compatibility code.
 */
using Zalvimex.Modbus.Shared.Interfaces.AtProtocol;

namespace Zalvimex.Modbus.Shared.Interfaces.AtInterfaces
{
    public interface IAtInterface
    {
        void SetProtocol(IModbusAtProtocol protocol);

        ushort GetCompatibilityCode();
    }
}
