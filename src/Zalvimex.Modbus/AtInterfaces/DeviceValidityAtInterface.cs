/*
 * Writes a validity-date structure to the device as one register block through Protocol, returning
 * false with a logged error when Protocol is unset or the write fails.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using Zalvimex.Modbus.Shared.Helpers;
using Zalvimex.Modbus.Shared.Interfaces.AtInterfaces;
using Zalvimex.Modbus.Shared.Models.DTOs.DeviceValidityAtInterface;

namespace Zalvimex.Modbus.AtInterfaces;

public class DeviceValidityAtInterface(ILogger<DeviceValidityAtInterface> logger) : BaseAtInterface,
    IDeviceValidityAtInterface
{

    public static readonly ushort ITF_STD_COMPATIBLE_CODE = 0;
    /// <summary>
    /// Register offset where the date block write starts.
    /// </summary>
    private static readonly ushort ITF_IDT_DATE_CALIB = 42413;

    public override ushort GetCompatibilityCode()
    {
        return ITF_STD_COMPATIBLE_CODE;
    }

    public bool SetValidityDate(DateValidityDto validityDates)
    {
        if (Protocol == null)
        {
            logger.LogError("Protocol is not set");
            return false;
        }

        // This register block is written from the struct's raw bytes, and the count assumes the
        // struct has an even byte size.
        var hasSucceed = Protocol.WriteNMots(Convert.ToUInt16(Marshal.SizeOf(validityDates) / 2), ITF_IDT_DATE_CALIB,
            validityDates.RawSerialize(), true);
        // With the response flag set, success needs the device's acknowledgement to pass its
        // check, within the protocol's own retries.
        if (!hasSucceed)
        {
            logger.LogError("Failed to write validity dates");
        }

        return hasSucceed;
    }
}
