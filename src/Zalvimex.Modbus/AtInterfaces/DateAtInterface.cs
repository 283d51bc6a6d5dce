/*
 * Writes a date to the device once a protocol has been injected. The DTO is serialized to raw
 * bytes and sent as one multi-word write at a fixed register, with a reply expected.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using Zalvimex.Modbus.Shared.Helpers;
using Zalvimex.Modbus.Shared.Interfaces.AtInterfaces;
using Zalvimex.Modbus.Shared.Models.DTOs.DateAtInterface;

namespace Zalvimex.Modbus.AtInterfaces;

public class DateAtInterface(ILogger<DateAtInterface> logger)
    : BaseAtInterface, IDateAtInterface
{
    private static readonly ushort ITF_TPMS_DATE_COMPATIBLE_CODE = 23;
    private static readonly ushort ITF_TPMSDATE_RW_DATE = 42412;

    public override ushort GetCompatibilityCode()
    {
        return ITF_TPMS_DATE_COMPATIBLE_CODE;
    }

    public bool WriteDate(DateDTO date)
    {
        if (Protocol == null)
        {
            logger.LogError("Protocol is not set");
            return false;
        }

        // The word count is the marshalled size of the DTO halved, so a 12-byte layout sends 6
        // words, and an odd size leaves its last byte out of the count.
        var hasSucceeded = Protocol.WriteNMots(Convert.ToUInt16(Marshal.SizeOf(date) / 2), ITF_TPMSDATE_RW_DATE,
            date.RawSerialize(), true);
        if (!hasSucceeded)
        {
            logger.LogError("Failed to write date");
        }

        return hasSucceeded;
    }
}
