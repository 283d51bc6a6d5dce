/*
 * Carries the timeout, in milliseconds, for a boot-mode support background job.
 */
namespace Zalvimex.Modbus.Shared.Models;

public class BootModeSupportBgWorkerArgs
{
    public int TimeoutMs { get; set; }
}
