/*
 * Reads a hash from one register and turns it into an uppercase hex string. GetSha1 reads 10 words
 * inside an OnCommandReadTimeout scope of 1_000. It returns false when Protocol is null, when the
 * read fails, or when the device answers IllegalDataAddress; on every failure sha1 stays empty.
 */
using System;
using System.Text;
using Microsoft.Extensions.Logging;
using Zalvimex.Common.Shared.Helpers;
using Zalvimex.Modbus.AtExceptions;
using Zalvimex.Modbus.AtInterfaces.Helpers;
using Zalvimex.Modbus.Shared.Interfaces.AtInterfaces;
using Zalvimex.Modbus.Shared.Models.DTOs.JobFileManagementAtInterface;

namespace Zalvimex.Modbus.AtInterfaces;

public class JobHashAtInterface : BaseAtInterface, IJobHashAtInterface
{
    private readonly ILogger<JobHashAtInterface> _logger;

    private static readonly ushort ITF_JOB_HASH = 0x0040; // 64

    private static readonly ushort ITF_JOB_HASH_GET_SHA1 = 0xB212; // 45586

    public JobHashAtInterface(ILogger<JobHashAtInterface> logger)
    {
        _logger = logger;
    }

    public override ushort GetCompatibilityCode()
    {
        return ITF_JOB_HASH;
    }

    public bool GetSha1(out string sha1)
    {
        sha1 = string.Empty;
        if (Protocol == null)
        {
            _logger.LogError("Protocol is not set");
            return false;
        }

        bool res = false;
        try
        {
            using (new OnCommandReadTimeout(Protocol, 1_000))
            {
                res = Protocol.ReadNMots(
                Convert.ToUInt16(10),
                ITF_JOB_HASH_GET_SHA1,
                out var data);
                if (res)
                {
                    sha1 = GetStringFromHash(data);
                }
            }
        }
        catch (IllegalDataAddress)
        {
            _logger.LogDebug("Function not supported by the device");
            return false;
        }

        if (res == false)
            _logger.LogError("Failed to perform file action");
        return res;
    }

    /// <summary>
    /// Formats each byte as two uppercase hex digits in array order; for example, { 0x0A, 0xFF }
    /// gives "0AFF", and an empty array gives an empty string.
    /// </summary>
    public static string GetStringFromHash(byte[] hash)
    {
        var result = new StringBuilder();
        foreach (var t in hash) result.Append(t.ToString("X2"));
        return result.ToString();
    }
}
