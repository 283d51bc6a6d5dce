using Zalvimex.Modbus.Constants;
using Zalvimex.Modbus.Shared.Models.Enums;
using Zalvimex.Modbus.Shared.Models.Files;

namespace Zalvimex.Modbus.AtDevices;

/// <summary>
/// Per-task context (Job vs Graph) for remote file synchronisation.
/// </summary>
/// <param name="Group">Modbus memory group address.</param>
/// <param name="TaskType">Background task type (Jobs or Graphs).</param>
/// <param name="Store">The remote file store (JOB or GRAPH).</param>
/// <param name="Resources">UI/log resource keys for this task type.</param>
internal sealed record FileSyncContext(
    ushort Group,
    BackgroundTaskType TaskType,
    IDeviceFileStore Store,
    FileSyncResources Resources)
{
    /// <summary>Maps each local saved file name to its original remote file name.</summary>
    internal Dictionary<string, string> OriginalNameByFileName { get; } = [];

    /// <summary>
    /// Job sync reads from the history memory group and stores files through a JobFile bound to
    /// this serial number. The strings are localizer keys, not display text, so their spelling,
    /// including "FIle", must match the resource entries.
    /// </summary>
    internal static FileSyncContext ForJobs(string serialNumber) => new(
        ModbusConstants.GROUP_HISTORY,
        BackgroundTaskType.SynchronizeJobs,
        new JobFile(serialNumber),
        new FileSyncResources(
            "JobRetrieval_RetrieveJobFIleStart",
            "JobRetrieval_RetrieveJobFIleProgress",
            "JobRetrieval_RetrieveJobFIleCompleted",
            "JobRetrieval_DeviceCleanup",
            "JobRetrieval_DevicePartialCleanup",
            "JobRetrieval_LocalJobFilesDirectoryCleanup",
            "AlertUser_JobRetrievalFailedToSelectJob",
            "AlertUser_JobRetrievalFailedToRetrieveJobInfo",
            "AlertUser_JobRetrievalFailedToReadJobData"));

    /// <summary>
    /// Graph counterpart of ForJobs. A fresh context is built per call, so OriginalNameByFileName
    /// starts empty and is not shared between tasks.
    /// </summary>
    internal static FileSyncContext ForGraphs(string serialNumber) => new(
        ModbusConstants.GROUP_GRAPHS,
        BackgroundTaskType.SynchronizeGraphs,
        new GraphFile(serialNumber),
        new FileSyncResources(
            "GraphRetrieval_RetrieveGraphFileStart",
            "GraphRetrieval_RetrieveGraphFileProgress",
            "GraphRetrieval_RetrieveGraphFileCompleted",
            "GraphRetrieval_DeviceCleanup",
            "GraphRetrieval_DevicePartialCleanup",
            "GraphRetrieval_LocalGraphFilesDirectoryCleanup",
            "AlertUser_GraphRetrievalFailedToSelectGraph",
            "AlertUser_GraphRetrievalFailedToRetrieveGraphInfo",
            "AlertUser_GraphRetrievalFailedToReadGraphData"));
}
