/*
 * Command group that reads a SHA-1 value from the device as a string.
 */
namespace Zalvimex.Modbus.Shared.Interfaces.AtInterfaces
{
    public interface IJobHashAtInterface : IAtInterface
    {
        bool GetSha1(out string sha1);
    }
}
