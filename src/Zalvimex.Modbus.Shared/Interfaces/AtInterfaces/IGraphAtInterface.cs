/*
 * Graph command group that counts graph files and reads the selected file's name, size and
 * original name.
 */
using Zalvimex.Modbus.Shared.Models.DTOs.GraphAtInterface;

namespace Zalvimex.Modbus.Shared.Interfaces.AtInterfaces
{
    public interface IGraphAtInterface : IAtInterface
    {
        bool GetFileCount(out ushort fileCount);

        bool GetSelectedFileInformation(out GraphFileInformationDTO information);
    }
}
