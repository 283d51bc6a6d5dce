/*
 * Command group that reads the application software version as a string.
 */
namespace Zalvimex.Modbus.Shared.Interfaces.AtInterfaces
{
    public interface IVersionAtInterface : IAtInterface
    {
        bool GetSoftwareVersion(out string applicationVersion);
    }
}
