/*
 * Sends one file-management command to the device. It serializes a FileManagementDTO and writes it
 * as words to a single register inside an OnCommandReadTimeout scope of 1_000. It returns false
 * with an error log when Protocol is null or the write fails. Exceptions from the write, including
 * IllegalDataAddress, are not caught here and reach the caller.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using Zalvimex.Common.Shared.Helpers;
using Zalvimex.Modbus.AtExceptions;
using Zalvimex.Modbus.AtInterfaces.Helpers;
using Zalvimex.Modbus.Shared.Interfaces.AtInterfaces;
using Zalvimex.Modbus.Shared.Models.DTOs.JobFileManagementAtInterface;

namespace Zalvimex.Modbus.AtInterfaces;

public class JobFileManagementAtInterface : BaseAtInterface, IJobFileManagementAtInterface
{
    private readonly ILogger<JobFileManagementAtInterface> _logger;

    private static readonly ushort ITF_JOB_MANAGE = 0x003F; // 63

    private static readonly ushort ITF_JOB_MANAGE_FILE = 0xB208; // 45576

    public JobFileManagementAtInterface(ILogger<JobFileManagementAtInterface> logger)
    {
        _logger = logger;
    }

    public override ushort GetCompatibilityCode()
    {
        return ITF_JOB_MANAGE;
    }

    public bool ManageFile(FileManagementDTO fileAction)
    {
        if (Protocol == null)
        {
            _logger.LogError("Protocol is not set");
            return false;
        }

        bool res = false;
        using (new OnCommandReadTimeout(Protocol, 1_000))
        {
            // The word count is the DTO's marshalled size halved with integer division; for
            // example, a 6-byte DTO sends 3 words.
            res = Protocol.WriteNMots(
            Convert.ToUInt16(Marshal.SizeOf(fileAction) / 2),
            ITF_JOB_MANAGE_FILE,
            Shared.Helpers.BytesHelpers.RawSerialize(fileAction),
            true);
        }

        if (res == false)
            _logger.LogError("Failed to perform file action");

        return res;
    }
}
