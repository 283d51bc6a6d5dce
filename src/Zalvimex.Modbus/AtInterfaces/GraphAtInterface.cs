/*
 * Reads how many graph files the device holds and the information for the selected graph file,
 * each from its own register. The information block is decoded into GraphFileInformationDTO by
 * struct marshalling. Both methods return false with an error log when Protocol is null, and both
 * treat an IllegalDataAddress reply as an unsupported feature, returning false with a debug log.
 */
using System;
using Microsoft.Extensions.Logging;
using Zalvimex.Modbus.AtExceptions;
using Zalvimex.Modbus.AtInterfaces.Helpers;
using Zalvimex.Modbus.Shared.Interfaces.AtInterfaces;
using Zalvimex.Modbus.Shared.Models.DTOs.FileSystemAtInterface;
using Zalvimex.Modbus.Shared.Models.DTOs.GraphAtInterface;

namespace Zalvimex.Modbus.AtInterfaces;

public class GraphAtInterface : BaseAtInterface, IGraphAtInterface
{
    private readonly ILogger<GraphAtInterface> _logger;

    private static readonly ushort ITF_GRAPH_COMPATIBLE_CODE = 0x0049; // 73

    /// <summary>
    /// Graph file count register. It has the same field name as the file-system count but a
    /// different address, 0xB213.
    /// </summary>
    private static readonly ushort ITF_FILE_NB_FILES_GROUP = 0xB213; // 45587

    private static readonly ushort ITF_GRAPH_FILE_INFOS = 0xB214; // 45588

    public GraphAtInterface(ILogger<GraphAtInterface> logger)
    {
        _logger = logger;
    }

    public override ushort GetCompatibilityCode()
    {
        return ITF_GRAPH_COMPATIBLE_CODE;
    }

    public bool GetFileCount(out ushort fileCount)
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
                // The two bytes are decoded in host byte order. A false result here is returned
                // without an error log, unlike the information read below.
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

    public bool GetSelectedFileInformation(out GraphFileInformationDTO information)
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
                // Rounds the marshalled size up to whole words; for example, a 9-byte struct gives
                // (9 + 1) / 2 = 5 words, so the last odd byte is still read.
                ushort readLength = Convert.ToUInt16(
                    (System.Runtime.InteropServices.Marshal.SizeOf(information) + 1) / 2
                );
                res = Protocol.ReadNMots(
                    readLength,
                    ITF_GRAPH_FILE_INFOS,
                    out var data
                );
                if (res)
                {
                    // When the read fails, the default instance created at the top is what the
                    // caller receives.
                    information = Shared.Helpers.BytesHelpers.ByteArrayToStructure<GraphFileInformationDTO>(data);
                }
            }
        }
        catch (IllegalDataAddress)
        {
            _logger.LogDebug("Function not supported by the device");
            return false;
        }

        if (res == false)
            _logger.LogError("Failed to get graph file information");
        return res;
    }
}
