/*
 * Each Create call returns a new, separate SystemSerialLink.
 */
using Zalvimex.Modbus.Shared.Interfaces.Serial;

namespace Zalvimex.Modbus.Serial;

public class SystemSerialLinkFactory : ISerialLinkFactory
{
    public ISerialLink Create() => new SystemSerialLink();
}
