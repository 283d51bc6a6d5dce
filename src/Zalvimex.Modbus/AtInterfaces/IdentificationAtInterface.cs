/*
 * Reads device identification from fixed registers: a marshalled DeviceInformationDTO, a serial
 * number string and an 8-byte statistics block. It also writes the serial number back. The serial
 * number read and write share a 52-byte layout: a marker byte written as 0x10 and skipped on read,
 * then the text padded with zero bytes. Each method returns false with an error log when Protocol
 * is null, and catches IllegalDataAddress to return false with a debug log.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Extensions.Logging;
using Zalvimex.Common.Shared.Helpers;
using Zalvimex.Modbus.AtExceptions;
using Zalvimex.Modbus.AtInterfaces.Helpers;
using Zalvimex.Modbus.Shared.Interfaces.AtInterfaces;
using Zalvimex.Modbus.Shared.Models.DTOs.IdentificationAtInterface;

namespace Zalvimex.Modbus.AtInterfaces;

public class IdentificationAtInterface : BaseAtInterface, IIdentificationAtInterface
{
    private readonly ILogger<IdentificationAtInterface> _logger;

    private static readonly ushort ITF_IDENT_COMPATIBLE_CODE = 0x000B; // 11

    private static readonly ushort ITF_IDENT_INFO_DEVICE = 0xA500; // 42240

    private static readonly ushort ITF_IDENT_SERIALNUMBER = 0xA502; // 42242

    private static readonly ushort ITF_IDENT_UPTIME_AND_IN_DURATION = 0xB007; // 45063

    public IdentificationAtInterface(ILogger<IdentificationAtInterface> logger)
    {
        _logger = logger;
    }

    public override ushort GetCompatibilityCode()
    {
        return ITF_IDENT_COMPATIBLE_CODE;
    }

    public bool GetDeviceInformation(out DeviceInformationDTO info)
    {
        info = new();

        if (Protocol == null)
        {
            _logger.LogError("Protocol is not set");
            return false;
        }

        bool res = false;
        try
        {
            // The word count is the DTO's marshalled size halved and rounded down. No
            // OnCommandReadTimeout scope wraps this read.
            res = Protocol.ReadNMots(
                Convert.ToUInt16(Marshal.SizeOf(info) / 2),
                ITF_IDENT_INFO_DEVICE,
                out var data
            );
            if (res)
            {
                info = Shared.Helpers.BytesHelpers.ByteArrayToStructure<DeviceInformationDTO>(data);
            }
        }
        catch (IllegalDataAddress)
        {
            _logger.LogDebug("Function not supported by the device");
            return false;
        }

        if (res == false)
            _logger.LogError("Failed to get device information");
        return res;
    }

    public bool GetSerialNumber(out string serialNumber)
    {
        serialNumber = "Unknown";

        if (Protocol == null)
        {
            _logger.LogError("Protocol is not set");
            return false;
        }

        bool res = false;
        try
        {
            // 26 words give the same 52 bytes that WriteSerialNumber sends.
            res = Protocol.ReadNMots(Convert.ToUInt16(26), ITF_IDENT_SERIALNUMBER, out var data);
            if (res)
            {
                // The first byte (the 0x10 marker on write) is dropped, the rest is decoded as
                // UTF-8, and trailing zero bytes are trimmed.
                serialNumber = Encoding
                    .UTF8.GetString(data.ToArray().Skip(1).ToArray())
                    .TrimEnd('\0');
                // Cuts the text at the first inner zero byte. For example, A, B, zero, x, then
                // zeros trims to AB-zero-x and splits to AB; text with no inner zero is kept
                // whole.
                var splittedString = serialNumber.Split('\0');
                if (splittedString.Length > 1)
                {
                    serialNumber = splittedString[0];
                }
            }
        }
        catch (IllegalDataAddress)
        {
            _logger.LogDebug("Function not supported by the device");
            return false;
        }

        if (res == false)
            _logger.LogError("Failed to get device serial number");
        return res;
    }

    public bool WriteSerialNumber(string serialNumber)
    {
        if (Protocol == null)
        {
            _logger.LogError("Protocol is not set");
            return false;
        }

        bool res = false;
        try
        {
            // Prefixes the marker byte 0x10 before encoding, so "AB" becomes bytes 10 41 42
            // followed by 49 zero bytes in the 52-byte buffer.
            char startByte = Convert.ToChar(0x10);
            string tmpSerialNumber = serialNumber.Insert(0, startByte.ToString());
            // ASCII encoding turns each character outside ASCII into a single '?' byte.
            byte[] bytesSerialNumber = Encoding.ASCII.GetBytes(tmpSerialNumber);
            byte[] tmpBytesSerialNumber = new byte[52];
            // A serial number longer than 51 characters does not fit beside the marker, so
            // Array.Copy throws ArgumentException, which the IllegalDataAddress catch does not
            // handle. A null serialNumber fails at Insert before anything is written.
            Array.Copy(bytesSerialNumber, 0, tmpBytesSerialNumber, 0, bytesSerialNumber.Length);
            res = Protocol.WriteNMots(
                Convert.ToUInt16(tmpBytesSerialNumber.Length / 2),
                ITF_IDENT_SERIALNUMBER,
                tmpBytesSerialNumber,
                true
            );
        }
        catch (IllegalDataAddress)
        {
            _logger.LogDebug("Function not supported by the device");
            return false;
        }

        if (res == false)
            _logger.LogError("Failed to write serial number");

        return res;
    }

    public bool GetUptimeAndInChargeDuration(out DeviceStatisticsDTO deviceStatistics)
    {
        deviceStatistics = new();
        if (Protocol == null)
        {
            _logger.LogError("Protocol is not set");
            return false;
        }

        bool res = false;
        try
        {
            // Reads a fixed 4 words (8 bytes) and maps them onto DeviceStatisticsDTO. The length
            // is a constant here rather than taken from the struct size.
            res = Protocol.ReadNMots(
                Convert.ToUInt16(4),
                ITF_IDENT_UPTIME_AND_IN_DURATION,
                out var data
            );
            if (res)
            {
                deviceStatistics = Shared.Helpers.BytesHelpers.ByteArrayToStructure<DeviceStatisticsDTO>(data);
            }
        }
        catch (IllegalDataAddress)
        {
            _logger.LogDebug("Function not supported by the device");
            return false;
        }

        if (res == false)
            _logger.LogError("Failed to get device hardware version");
        return res;
    }
}
