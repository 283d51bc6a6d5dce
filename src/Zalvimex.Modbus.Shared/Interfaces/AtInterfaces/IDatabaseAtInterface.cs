/*
 * Reads every database version into a byte buffer of at most maxLength bytes.
 */
namespace Zalvimex.Modbus.Shared.Interfaces.AtInterfaces
{
    public interface IDatabaseAtInterface : IAtInterface
    {
        bool ReadAllVersions(out byte[] dest, int maxLength);
    }
}
