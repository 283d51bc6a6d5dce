/*
 * Reads the device's version block over Modbus. Once a protocol has been injected, ReadAllVersions
 * issues one multi-word read at a fixed register inside a 3000 ms timeout scope and returns the
 * bytes through an out array. A device that rejects the register address is logged at debug level
 * as unsupported, not as an error.
 */
using System;
using System.Linq;
using Microsoft.Extensions.Logging;
using Zalvimex.Modbus.AtExceptions;
using Zalvimex.Modbus.AtInterfaces.Helpers;
using Zalvimex.Modbus.Shared.Interfaces.AtInterfaces;

namespace Zalvimex.Modbus.AtInterfaces;

public class DatabaseAtInterface(ILogger<DatabaseAtInterface> logger) : BaseAtInterface, IDatabaseAtInterface
{

    #region ModbusAddressFields

    private static readonly ushort ITF_TPMS_DATABASE_COMPATIBLE_CODE = 22;
    private static readonly ushort ITF_TPMSDBS_R_VERSIONS = 42410;

    #endregion

    public override ushort GetCompatibilityCode()
    {
        return ITF_TPMS_DATABASE_COMPATIBLE_CODE;
    }

    public bool ReadAllVersions(out byte[] dest, int maxLength)
    {
        // dest starts as maxLength zero bytes, so the early return when no protocol is set still
        // hands back an array of the requested size.
        dest = Enumerable.Repeat<byte>(0, maxLength).ToArray();
        if (Protocol == null)
        {
            logger.LogError("Protocol is not set");
            return false;
        }

        var hasSucceeded = false;
        try
        {
            // The scope object is disposed when the block exits, including when the read throws.
            using (new OnCommandReadTimeout(Protocol, 3000))
            {
                // The request is capped at 240 bytes and then halved into words: maxLength 300
                // becomes 240, so 120 words are read; an odd length such as 7 reads 3 words.
                maxLength = maxLength > 240 ? 240 : maxLength;
                hasSucceeded = Protocol.ReadNMots(
                    Convert.ToUInt16(maxLength / 2),
                    ITF_TPMSDBS_R_VERSIONS,
                    out dest);
                if (hasSucceeded)
                {
                    // On success only the first 40 bytes are kept, whatever length was requested.
                    dest = dest.Take(40).ToArray<byte>();
                }
            }
        }
        catch (IllegalDataAddress)
        {
            // IllegalDataAddress is rethrown past the protocol's retry loop, so it arrives here
            // and ends the call with false.
            logger.LogDebug("Function not supported by the device");
            return false;
        }
        if (!hasSucceeded)
        {
            logger.LogError("Failed to read all versions");
        }
        return hasSucceeded;
    }
}
