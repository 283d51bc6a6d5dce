/*
 * Generic device-to-disk file transfer and device cleanup, driven by a FileSyncContext that
 * supplies the group, resource keys, task type and local store. SaveFilesLocally walks files by
 * index, reading each name and size through a caller-given delegate. It pulls each file in
 * PART_SIZE chunks through ExtractSelectedFile and fills ctx.OriginalNameByFileName, which
 * PartialDeviceCleanup later uses to address files on the device. FullDeviceCleanup deletes the
 * whole group, CreateArchive copies the store into the archive folder, and CleanupLocalDirectory
 * empties the store.
 */
using Zalvimex.Common.Shared.Configuration;
using Zalvimex.Modbus.Constants;
using Zalvimex.Modbus.FileSync;
using Zalvimex.Modbus.Helpers;
using Zalvimex.Modbus.Services;
using Zalvimex.Modbus.Shared.Interfaces.AtInterfaces;
using Zalvimex.Modbus.Shared.Models;
using Zalvimex.Modbus.Shared.Models.DTOs.FileSystemAtInterface;
using Zalvimex.Modbus.Shared.Models.DTOs.JobFileManagementAtInterface;
using Zalvimex.Modbus.Shared.Models.Enums.JobFileManagement;

namespace Zalvimex.Modbus.AtDevices;

public abstract partial class BaseAtDevice
{
    private void ReportTaskProgress(FileSyncContext ctx, int progress, string message)
    {
        BackgroundTaskProgress(ctx.TaskType, progress, message, notifyUser: false);
    }

    private (bool success, string userError) SaveFilesLocally(FileSyncContext ctx, ushort filesCount, IFileSystemAtInterface fsItf, TryReadFileInformation tryReadFileInformation,
                                                              HashJobChecker? hashJobChecker, out ushort emptyFile, out ushort nbFileRetrieved)
    {
        // Starts a store session and points the hash checker at the same store before any file is
        // extracted.
        ctx.Store.StartSync();
        hashJobChecker?.SetFileHandler(ctx.Store);
        emptyFile = 0;
        nbFileRetrieved = 0;
        int currentPercent = 0;

        while (nbFileRetrieved < filesCount)
        {
            try
            {
                uint retry = 0;
                string fileName;
                uint fileSize;
                string originalFileName;

                // Makes up to 4 reads while the entry has no name and a size of zero. Any select
                // or info failure aborts the whole save.
                do
                {
                    retry++;
                    // #2 Select file
                    if (!fsItf.SelectFile(Convert.ToUInt16(nbFileRetrieved)))
                    {
                        Logger.LogError("Failed to select next file");
                        return (false, (string)StringLocalizer[ctx.Resources.FailedToSelectFile]);
                    }
                    if (!tryReadFileInformation(out fileName, out fileSize, out originalFileName))
                    {
                        Logger.LogError("Failed to get file information");
                        return (false, (string)StringLocalizer[ctx.Resources.FailedToRetrieveFileInfo]);
                    }
                } while (retry < 4 && fileName.Length <= 0 && fileSize == 0);

                // Entries still blank after the retries, or with a name but a size of 0, are
                // counted in emptyFile and skipped; they still advance the index.
                if (fileName.Length == 0)
                {
                    Logger.LogDebug($"NoName file '{fileName}' => {fileSize} bytes");
                    emptyFile++;
                }
                else if (fileSize == 0)
                {
                    Logger.LogDebug($"Empty file '{fileName}' => {fileSize} bytes");
                    emptyFile++;
                }
                else
                {
                    // Maps the local name to the device's original name for later per-file
                    // cleanup. A repeated name overwrites the earlier mapping.
                    ctx.OriginalNameByFileName[fileName] = originalFileName;
                    hashJobChecker?.StartNewFile();
                    ReportTaskProgress(ctx, currentPercent, (string)StringLocalizer[ctx.Resources.RetrieveFileStart, fileName, fileSize]);
                    Logger.LogDebug($"Saving file '{fileName}' => {fileSize} bytes");
                    bool extractAgain;
                    do
                    {
                        var (fileExtracted, error) = ExtractSelectedFile(ctx, fsItf, fileName, fileSize, currentPercent, nbFileRetrieved);
                        if (!fileExtracted)
                        {
                            return (false, error);
                        }
                        // Some zalvimex device have problem with hash while reading parameters file while switching to config, this solve the problem, in option ...
                        // Check the client object to know if some checker asked for a new extraction
                        // (command '_AT_FILESYSTEM_('S0101')SELECT_PARTIALREAD[...]' said bad hash when 'LIST', CRC16 on retrieved file content is always ok)
                        extractAgain = hashJobChecker?.ShouldExtractAgain(fileSize) ?? false;
                    } while (extractAgain);
                }
                nbFileRetrieved++;
                // Progress is capped near 95 % to leave room for cleanup; with 4 files, after the
                // first it is 95*1/4 = 23.
                currentPercent = ((95 * nbFileRetrieved) / filesCount);
            }
            catch (Exception ex)
            {
                // Wraps any exception with the zero-based file index, so callers get an exception
                // rather than a false result.
                throw new Exception($"Error raised while handling #file: {nbFileRetrieved}", ex);
            }
        }

        return (true, string.Empty);
    }

    private (bool success, string userError) ExtractSelectedFile(FileSyncContext ctx, IFileSystemAtInterface fsItf, string fileName, uint fileSize, int percent, ushort currentFileId)
    {
        // Create part dto
        FileSelectPartDTO fileSelectPartDTO = new FileSelectPartDTO()
        {
            fOffset = 0,
            fNumFile = currentFileId,
            fSize = 0
        };

        ctx.Store.StartFreshFile(fileName);

        uint loadedSize = 0;
        fileSelectPartDTO.fOffset = 0;

        // Read file parts
        while (loadedSize < fileSize)
        {
            // Get file part
            ushort partSize;
            // With PART_SIZE 200, a 450-byte file is read as 200, 200 and 50 bytes. A file of 200
            // bytes or less is read in one call of its full size.
            if (fileSize > PART_SIZE)
            {
                var remainingBytes = fileSize - fileSelectPartDTO.fOffset;
                partSize = remainingBytes > PART_SIZE ? PART_SIZE : Convert.ToUInt16(remainingBytes);
            }
            else
            {
                partSize = Convert.ToUInt16(fileSize);
            }

            // Change part to retrieve
            fileSelectPartDTO.fSize = partSize;

            byte[] data;
            bool selected = fsItf.ReadData(fileSelectPartDTO, out data);

            //Read file data
            if (selected)
            {
                // Add data to file
                fileSelectPartDTO.fOffset += partSize;
                // Offset and loaded size advance by the requested part size, and the returned data
                // is appended as given.
                loadedSize += partSize;

                ctx.Store.AppendData(data);
            }
            else
            {
                Logger.LogError($"Failed to read file data '{fileName}' at offset {fileSelectPartDTO.fOffset}");
                return (false, (string)StringLocalizer[ctx.Resources.FailedToReadFileData]);
            }

            ReportTaskProgress(ctx, percent, (string)StringLocalizer[ctx.Resources.RetrieveFileProgress, fileName, loadedSize, fileSize]);
            Logger.LogDebug("Get file '" + fileName + "' next data part");
        }

        ReportTaskProgress(ctx, percent, (string)StringLocalizer[ctx.Resources.RetrieveFileCompleted, fileName]);
        Logger.LogDebug("File '" + fileName + "' successfully saved");

        return (true, string.Empty);
    }

    private void PartialDeviceCleanup(FileSyncContext ctx, IJobFileManagementAtInterface fsJob, HashSet<string> fileList, bool deleteAction)
    {
        int step = 1;
        int total = fileList.Count;

        var graphAction = FileManagementAction.DELETE_GRAPH;
        var jobAction = FileManagementAction.SYNCED;
        
        // With deleteAction the action is DELETE. Otherwise the graph group gets DELETE_GRAPH and
        // any other group gets SYNCED.
        var action = ctx.Group == ModbusConstants.GROUP_GRAPHS ? graphAction : jobAction;
        var cleanupAction = deleteAction ? FileManagementAction.DELETE : action;

        foreach (var file in fileList)
        {
            // Progress is the share of entries handled so far: step 1 of 4 gives 25. An empty list
            // skips the loop entirely.
            int progress = (int)((step / (double)total) * 100);
            var msg = deleteAction ? "Deleting job" : "Set job as synchronized";
            
            ReportTaskProgress(ctx, progress, (string)StringLocalizer[ctx.Resources.DevicePartialCleanup, msg, file, step, total]);

            // The device is addressed by the original name recorded during SaveFilesLocally,
            // falling back to the local name.
            string originalName = ctx.OriginalNameByFileName.GetValueOrDefault(file, file);
            var fileManagementArgs = new FileManagementDTO()
            {
                fName = originalName,
                fGroup = ctx.Group,
                fAction = (ushort)cleanupAction
            };

            bool cleanup = fsJob.ManageFile(fileManagementArgs);
            // A failed entry is only logged, and the loop continues.
            if (!cleanup)
            {
                Logger.LogError($"Failed to unitary delete file named {file} on device");
            }

            step++;
        }
    }

    private void FullDeviceCleanup(FileSyncContext ctx, IFileSystemAtInterface fsItf)
    {
        ReportTaskProgress(ctx, 97, (string)StringLocalizer[ctx.Resources.DeviceCleanup]);

        // Deletes the whole group on the device; a failure is only logged.
        bool jobDeleteSucceded = fsItf.DeleteGroup(ctx.Group);
        if (!jobDeleteSucceded)
        {
            Logger.LogError("Failed to delete files on devices");
        }
        else
        {
            Logger.LogInformation("Device cleanup done");
        }
    }

    private void CreateArchive(FileSyncContext ctx)
    {
        // Backup all files from this session
        //
        var jobSettings = UserSettings.CurrentValue.Jobs;
        string archivePath = jobSettings.GetArchivePath();

        // Only the default archive path is created automatically. A configured path must already
        // exist, or the archive is skipped with an error log.
        if (string.Equals(archivePath, JobsSettings.DefaultArchivePath, StringComparison.OrdinalIgnoreCase))
        {
            // Assume a specific user path is enabled (by default backupFolder is null, but if specific name given in config it will not create directory to backup)
            Directory.CreateDirectory(archivePath);
        }

        if (!string.IsNullOrEmpty(archivePath) && Directory.Exists(archivePath))
        {
            ctx.Store.CreateLocalArchive(archivePath);
            Logger.LogInformation("Archive done");
        }
        else
        {
            Logger.LogError("Failed to create local archive because destination folder doesn't exists");
        }
    }

    private void CleanupLocalDirectory(FileSyncContext ctx)
    {
        // Cleanup local directory files
        ReportTaskProgress(ctx, 100, (string)StringLocalizer[ctx.Resources.LocalDirectoryCleanup]);
        Logger.LogDebug("Cleaning local files folder");
        // Called on success, failure and exception paths alike, so the store never keeps files
        // between syncs.
        ctx.Store.DeleteAll();
    }
}
