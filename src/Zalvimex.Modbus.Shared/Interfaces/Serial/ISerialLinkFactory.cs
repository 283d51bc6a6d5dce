/*
 * Produces ISerialLink instances for code that needs a serial link.
 */
namespace Zalvimex.Modbus.Shared.Interfaces.Serial;

public interface ISerialLinkFactory
{
    ISerialLink Create();
}
