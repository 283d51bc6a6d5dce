/*
 * Reads and writes the device's wifi settings as one block of 16-bit words at a single register
 * address. Bytes are converted to and from WifiSettingsDTO by struct marshalling. Both methods
 * need Protocol from BaseAtInterface to be set, and both run their transfer inside an
 * OnCommandReadTimeout scope built from Protocol with the value 300000.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using Zalvimex.Modbus.AtExceptions;
using Zalvimex.Modbus.AtInterfaces.Helpers;
using Zalvimex.Modbus.Shared.Interfaces.AtInterfaces;
using Zalvimex.Modbus.Shared.Models.DTOs.ExtendedIdentificationAtInterface;

namespace Zalvimex.Modbus.AtInterfaces;

public class ExtendedIdentificationAtInterface : BaseAtInterface, IExtendedIdentificationAtInterface
{
    private readonly ILogger<ExtendedIdentificationAtInterface> _logger;

    /// <summary>
    /// Code that GetCompatibilityCode returns for this interface.
    /// </summary>
    private static readonly ushort ITF_IDENTIFICATION_CODE_ETENDU = 0x0020; // 32

    /// <summary>
    /// Register address used by both the read and the write of the wifi block.
    /// </summary>
    private static readonly ushort ITF_IDT_RW_DEVICE_UART_WIFI = 0xD001; // 53257

    public ExtendedIdentificationAtInterface(ILogger<ExtendedIdentificationAtInterface> logger)
    {
        _logger = logger;
    }

    public override ushort GetCompatibilityCode()
    {
        return ITF_IDENTIFICATION_CODE_ETENDU;
    }

    public bool ReadWifiSettings(out WifiSettingsDTO wifiSettings)
    {
        wifiSettings = new();

        if (Protocol == null)
        {
            _logger.LogError("Protocol is not set");
            return false;
        }

        bool res = false;
        try
        {
            using (new OnCommandReadTimeout(Protocol, 300000))
            {
                // The word count is the marshalled size of WifiSettingsDTO halved with integer
                // division. For example, a 64-byte struct reads 32 words, and an odd size would
                // leave its last byte out.
                res = Protocol.ReadNMots(
                    Convert.ToUInt16(Marshal.SizeOf(wifiSettings) / 2),
                    ITF_IDT_RW_DEVICE_UART_WIFI,
                    out var data
                );
                if (res)
                {
                    // The returned bytes are laid onto the struct field by field. When the read
                    // fails, the caller keeps the default instance created at the top.
                    wifiSettings = Shared.Helpers.BytesHelpers.ByteArrayToStructure<WifiSettingsDTO>(data);
                }
            }
        }
        catch (IllegalDataAddress)
        {
            // An IllegalDataAddress reply counts as the feature being absent: the method returns
            // false with only a debug log, so the error log below is skipped.
            _logger.LogDebug("Function not supported by the device");
            return false;
        }

        if (res == false)
            _logger.LogError("Failed to get device wifi settings");
        return res;
    }

    public bool WriteWifiSettings(WifiSettingsDTO wifiSettings)
    {
        if (Protocol == null)
        {
            _logger.LogError("Protocol is not set");
            return false;
        }

        using (new OnCommandReadTimeout(Protocol, 300000))
        {
            // There is no catch here, so an IllegalDataAddress or any other exception from the
            // write reaches the caller. The payload is the raw serialized struct, with the word
            // count computed the same way as in the read.
            bool res = Protocol.WriteNMots(
                Convert.ToUInt16(Marshal.SizeOf(wifiSettings) / 2),
                ITF_IDT_RW_DEVICE_UART_WIFI,
                Shared.Helpers.BytesHelpers.RawSerialize(wifiSettings),
                true
            );

            if (res == false)
                _logger.LogError("Failed to write wifi settings");
            return res;
        }
    }
}
