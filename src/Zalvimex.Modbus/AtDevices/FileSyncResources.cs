namespace Zalvimex.Modbus.AtDevices;

/// <summary>
/// Per-task UI/log strings used while syncing remote files.
/// </summary>
internal sealed record FileSyncResources(
    string RetrieveFileStart,
    string RetrieveFileProgress,
    string RetrieveFileCompleted,
    string DeviceCleanup,
    string DevicePartialCleanup,
    string LocalDirectoryCleanup,
    string FailedToSelectFile,
    string FailedToRetrieveFileInfo,
    string FailedToReadFileData);
