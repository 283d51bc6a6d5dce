/*
 * Browses and reads files on the device through a small set of registers. A group is chosen by
 * writing its number, and its file count is then read back. A file, or a byte range of it, is
 * chosen by writing a FileSelectPartDTO, after which information or data are read from fixed
 * addresses. Selection persists on the device between calls, so reads that take no group or file
 * argument report on whatever the last selection write set. Each data-access method returns false
 * with an error log when Protocol is null, and the methods that read registers catch
 * IllegalDataAddress and return false.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using Zalvimex.Modbus.AtExceptions;
using Zalvimex.Modbus.AtInterfaces.Helpers;
using Zalvimex.Modbus.Shared.Interfaces.AtInterfaces;
using Zalvimex.Modbus.Shared.Models.DTOs.FileSystemAtInterface;

namespace Zalvimex.Modbus.AtInterfaces;

public class FileSystemAtInterface : BaseAtInterface, IFileSystemAtInterface
{
    private readonly ILogger<FileSystemAtInterface> _logger;

    private static readonly ushort ITF_FILE_SYSTEM_COMPATIBLE_CODE = 0x0012; // 18

    private static readonly ushort ITF_FILE_SELECT_GROUP = 0xB200; // 45568

    private static readonly ushort ITF_FILE_NB_FILES_GROUP = 0xB201; // 45569

    private static readonly ushort ITF_FILE_SELECT_FILE = 0xB202; // 45570

    /// <summary>
    /// Has the same address, 0xB202, as ITF_FILE_SELECT_FILE, so selecting a whole file and
    /// selecting a part both write the FileSelectPartDTO layout to one register.
    /// </summary>
    private static readonly ushort ITF_FILE_SELECT_PART = 0xB202; // 45570

    private static readonly ushort ITF_FILE_INFOS = 0xB206; // 45574

    private static readonly ushort ITF_FILE_READ_DATA = 0xB207; // 45575

    private static readonly ushort ITF_FILE_DELETE_GROUP = 0xB209; // 45577

    public FileSystemAtInterface(ILogger<FileSystemAtInterface> logger)
    {
        _logger = logger;
    }

    public override ushort GetCompatibilityCode()
    {
        return ITF_FILE_SYSTEM_COMPATIBLE_CODE;
    }

    public bool DeleteGroup(ushort group)
    {
        if (Protocol == null)
        {
            _logger.LogError("Protocol is not set");
            return false;
        }

        bool res = false;
        using (new OnCommandReadTimeout(Protocol, 300000))
        {
            // The group number is sent as one word through BitConverter.GetBytes, which uses the
            // host byte order (little-endian on common platforms).
            res = Protocol.WriteNMots(1, ITF_FILE_DELETE_GROUP, BitConverter.GetBytes(group), true);
        }

        if (res == false)
            _logger.LogError("Failed to delete group");
        return res;
    }

    public bool SelectGroup(ushort group)
    {
        if (Protocol == null)
        {
            _logger.LogError("Protocol is not set");
            return false;
        }

        // Unlike DeleteGroup, this write has no OnCommandReadTimeout scope, and any
        // IllegalDataAddress it raises reaches the caller.
        bool res = Protocol.WriteNMots(1, ITF_FILE_SELECT_GROUP, BitConverter.GetBytes(group), true);

        if (res == false)
            _logger.LogError("Failed to select group");
        return res;
    }

    /// <summary>
    /// Reads the count for whichever group the device currently has selected. It is private, so
    /// outside callers reach it only through the overload below, which writes the group selection
    /// first.
    /// </summary>
    private bool GetFileCount(out ushort fileCount)
    {
        fileCount = 0;
        if (Protocol == null)
        {
            _logger.LogError("Protocol is not set");
            return false;
        }

        bool res = false;
        try
        {
            res = Protocol.ReadNMots(1, ITF_FILE_NB_FILES_GROUP, out var data);
            if (res)
            {
                // One word comes back as two bytes and is decoded in host byte order; for example,
                // bytes 05 00 give 5 on a little-endian machine.
                fileCount = BitConverter.ToUInt16(data, 0);
            }
        }
        catch (IllegalDataAddress)
        {
            _logger.LogDebug("Function not supported by the device");
            return false;
        }

        return res;
    }

    public bool GetFileCount(ushort group, out ushort fileCount)
    {
        fileCount = 0;
        if (Protocol == null)
        {
            _logger.LogError("Protocol is not set");
            return false;
        }

        // The count is read only after the selection write succeeds. A failed selection skips the
        // read, leaves fileCount at 0 and logs the error below.
        var resSelectGroup = SelectGroup(group);


        if (resSelectGroup)
        {
            resSelectGroup = GetFileCount(out fileCount);
        }

        if (!resSelectGroup)
            _logger.LogError("Failed to get file count");
        return resSelectGroup;
    }

    private bool SelectFile(FileSelectPartDTO filePart)
    {
        if (Protocol == null)
        {
            _logger.LogError("Protocol is not set");
            return false;
        }

        bool res = false;
        using (new OnCommandReadTimeout(Protocol, 10000))
        {
            res = Protocol.WriteNMots(
                Convert.ToUInt16(Marshal.SizeOf(filePart) / 2),
                ITF_FILE_SELECT_FILE,
                Shared.Helpers.BytesHelpers.RawSerialize(filePart),
                true
            );
        }

        if (res == false)
            _logger.LogError("Failed to Select File part");
        return res;
    }

    public bool SelectFile(ushort fileNum)
    {
        if (Protocol == null)
        {
            _logger.LogError("Protocol is not set");
            return false;
        }

        // Only the file number is set; offset and size are sent as 0 through the same register
        // write as a part selection.
        var filePart = new FileSelectPartDTO
        {
            fNumFile = fileNum,
            fOffset = 0,
            fSize = 0
        };
        return SelectFile(filePart);
    }

    public bool GetSelectedFileInformation(out FileInformationDTO information)
    {
        information = new();

        if (Protocol == null)
        {
            _logger.LogError("Protocol is not set");
            return false;
        }

        bool res = false;
        try
        {
            using (new OnCommandReadTimeout(Protocol, 10000))
            {
                // Reads the marshalled size of FileInformationDTO in words, halved and rounded
                // down. No file number is sent, so the file described is whichever one earlier
                // selection writes chose.
                res = Protocol.ReadNMots(
                    Convert.ToUInt16(Marshal.SizeOf(information) / 2),
                    ITF_FILE_INFOS,
                    out var data
                );
                if (res)
                {
                    information = Shared.Helpers.BytesHelpers.ByteArrayToStructure<FileInformationDTO>(data);
                }
            }
        }
        catch (IllegalDataAddress)
        {
            _logger.LogDebug("Function not supported by the device");
            return false;
        }

        if (res == false)
            _logger.LogError("Failed to get file information");
        return res;
    }

    public bool ReadData(FileSelectPartDTO currentFile, out byte[] data)
    {
        // Pre-fills fSize + 1 zero bytes, so on every failure path the caller still gets a zeroed
        // buffer one byte longer than the requested size.
        data = Enumerable.Repeat((byte)0, currentFile.fSize + 1).ToArray();
        if (Protocol == null)
        {
            _logger.LogError("Protocol is not set");
            return false;
        }

        bool res = false;
        try
        {
            // The part selection is written first and runs inside this try, so an
            // IllegalDataAddress from it also returns false here. If the selection returns false,
            // res stays false, nothing is read and the error below is logged.
            if (SelectFilePart(currentFile))
            {
                using (new OnCommandReadTimeout(Protocol, 5000))
                {
                    // The word count rounds the byte size up: fSize 5 gives (5 + 1) / 2 = 3 words,
                    // which is 6 bytes, and fSize 6 also gives 3 words.
                    res = Protocol.ReadNMots(
                        Convert.ToUInt16((currentFile.fSize + 1) / 2),
                        ITF_FILE_READ_DATA,
                        out var tmpData
                    );

                    if (res)
                    {
                        // Drops the padding byte that odd sizes produce; for example, 6 bytes
                        // received for fSize 5 are cut to 5. If the device returns fewer bytes
                        // than fSize, the result is that shorter length.
                        data = tmpData.Take(currentFile.fSize).ToArray();
                    }
                }
            }
        }
        catch (IllegalDataAddress)
        {
            _logger.LogDebug("Function not supported by the device");
            return false;
        }

        if (res == false)
            _logger.LogError("Failed to read data");
        return res;
    }

    public bool SelectFilePart(FileSelectPartDTO fileSelectPart)
    {
        if (Protocol == null)
        {
            _logger.LogError("Protocol is not set");
            return false;
        }

        bool res = false;
        using (new OnCommandReadTimeout(Protocol, 5000))
        {
            // Uses the same serialization and the same register as the private SelectFile, with an
            // OnCommandReadTimeout value of 5000 instead of 10000.
            res = Protocol.WriteNMots(
                Convert.ToUInt16(Marshal.SizeOf(fileSelectPart) / 2),
                ITF_FILE_SELECT_PART,
                Shared.Helpers.BytesHelpers.RawSerialize(fileSelectPart),
                true
            );
        }

        if (res == false)
            _logger.LogError("Failed to select file part");
        return res;
    }
}
