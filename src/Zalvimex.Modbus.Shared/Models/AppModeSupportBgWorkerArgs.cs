/*
 * Carries the timeout, in milliseconds, for an app-mode support background job.
 */
namespace Zalvimex.Modbus.Shared.Models;

public class AppModeSupportBgWorkerArgs
{
    public int TimeoutMs { get; set; }
}
