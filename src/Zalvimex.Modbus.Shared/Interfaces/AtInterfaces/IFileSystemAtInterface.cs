/*
 * File-system command group that addresses storage by group and file number, using separate select
 * and read calls. Part requests use the file number, offset and size of FileSelectPartDTO, and
 * every call reports success as a boolean.
 */
using Zalvimex.Modbus.Shared.Models.DTOs.FileSystemAtInterface;

namespace Zalvimex.Modbus.Shared.Interfaces.AtInterfaces
{
    public interface IFileSystemAtInterface : IAtInterface
    {
        bool DeleteGroup(ushort group);

        bool SelectGroup(ushort group);

        bool GetFileCount(ushort group, out ushort fileCount);

        bool SelectFile(ushort fileNum);

        bool GetSelectedFileInformation(out FileInformationDTO information);

        bool ReadData(FileSelectPartDTO currentFile, out byte[] data);

        bool SelectFilePart(FileSelectPartDTO fileSelectPart);
    }
}
