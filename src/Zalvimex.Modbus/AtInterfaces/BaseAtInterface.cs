/*
 * Base for the AT interfaces: holds the Modbus protocol that SetProtocol injects, while each
 * subclass supplies its own compatibility code.
 */
using Zalvimex.Modbus.Shared.Interfaces.AtInterfaces;
using Zalvimex.Modbus.Shared.Interfaces.AtProtocol;

namespace Zalvimex.Modbus.AtInterfaces;

public abstract class BaseAtInterface : IAtInterface
{
    protected IModbusAtProtocol Protocol;

    public abstract ushort GetCompatibilityCode();

    public void SetProtocol(IModbusAtProtocol protocol)
    {
        Protocol = protocol;
    }
}
