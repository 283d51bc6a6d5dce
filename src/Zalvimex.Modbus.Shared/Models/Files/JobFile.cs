/*
 * Device file store for jobs, kept under Jobs/serial and archived with the label JobsExtract.
 */
namespace Zalvimex.Modbus.Shared.Models.Files;

public class JobFile : DeviceFileStore
{
    private const string JobDirectory = "Jobs";
    private const string ArchiveLabel = "JobsExtract";

    public JobFile(string deviceSN) : base(deviceSN, JobDirectory, ArchiveLabel)
    {
    }
}
