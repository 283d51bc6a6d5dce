/*
 * Pulls graph files off a connected device on a background worker, keeps only those recorded by
 * this device, hands them to a caller-supplied sender, then clears or marks them on the device.
 * SynchronizeGraphsAsync creates the worker and passes the sender as its argument.
 * SynchronizeGraphs runs on that worker and builds a FileSyncContext whose local store is shared
 * by SaveFilesLocally, TrimTrailingNulBytes, DropGraphsFromAnotherDevice, CreateArchive and the
 * cleanup helpers. Every exit sets e.Result to a CompletedBackgroundTaskResult tagged
 * SynchronizeGraphs, which RunWorkerCompleted turns into the completion event. Once files have
 * been saved, the local store is emptied on every exit path.
 */
using Zalvimex.Modbus.Constants;
using Zalvimex.Modbus.Helpers;
using Zalvimex.Modbus.Shared.Helpers;
using Zalvimex.Modbus.Shared.Interfaces.AtInterfaces;
using Zalvimex.Modbus.Shared.Models;
using Zalvimex.Modbus.Shared.Models.DTOs.FileSystemAtInterface;
using Zalvimex.Modbus.Shared.Models.DTOs.GraphAtInterface;
using Zalvimex.Modbus.Shared.Models.DTOs.JobFileManagementAtInterface;
using Zalvimex.Modbus.Shared.Models.Enums;
using Zalvimex.Modbus.Shared.Models.Enums.JobFileManagement;
using Zalvimex.Modbus.Shared.Models.Files;
using System.ComponentModel;
using System.IO.Compression;
using log4net;
using Zalvimex.Common.Shared.Configuration;
using Zalvimex.Modbus.FileSync;
using Zalvimex.Modbus.Services;

namespace Zalvimex.Modbus.AtDevices;

public abstract partial class BaseAtDevice
{
#region Public Methods protected part
    /// <summary>
    /// Progress for this task never raises a user notification. The signature matches the
    /// Action&lt;int, string&gt; handed to the sender delegate, so the sender reports through the
    /// same worker.
    /// </summary>
    protected virtual void ReportGraphTaskProgress(int progress, string message)
    {
        BackgroundTaskProgress(BackgroundTaskType.SynchronizeGraphs, progress, message, notifyUser: false);
    }

    /// <summary>
    /// Builds the error result. RunWorkerCompleted copies its Error into the completion event.
    /// </summary>
    protected virtual CompletedBackgroundTaskResult CreateErrorGraphTaskCompletedResult(string error)
    {
        return new CompletedBackgroundTaskResult()
        {
            BackgroundTaskType = BackgroundTaskType.SynchronizeGraphs,
            Error = error
        };
    }

    protected virtual CompletedBackgroundTaskResult CreateSuccessGraphTaskCompletedResult(string successMessage)
    {
        return new CompletedBackgroundTaskResult()
        {
            BackgroundTaskType = BackgroundTaskType.SynchronizeGraphs,
            SuccessMessage = successMessage
        };
    }

    /// <summary>
    /// Adapts the graph interface to the TryReadFileInformation delegate used by SaveFilesLocally,
    /// so the file-system read loop does not depend on the graph DTO. The out values are set to
    /// empty and zero first, so they are defined when the device read fails and false is returned.
    /// </summary>
    private static TryReadFileInformation CreateGraphFileInformationReader(IGraphAtInterface graphItf)
    {
        return (out string fileName, out uint fileSize, out string originalFileName) =>
        {
            fileName = string.Empty;
            fileSize = 0;
            originalFileName = string.Empty;

            if (!graphItf.GetSelectedFileInformation(out GraphFileInformationDTO selectedFileInfos))
            {
                return false;
            }

            fileName = selectedFileInfos.fName;
            fileSize = selectedFileInfos.fSize;
            originalFileName = selectedFileInfos.fOriginalName;
            return true;
        };
    }

    protected virtual void SynchronizeGraphs(object? sender, DoWorkEventArgs e)
    {
        // The argument is the sender delegate given to SynchronizeGraphsAsync. It takes the serial
        // number and a progress callback and returns the send status.
        var graphsSenderAsync = (Func<string, Action<int, string>, Task<FileSentStatus>>)e.Argument!;

        // Use the log4net ThreadContext to set device context for all logs in this thread
        using (ThreadContext.Stacks["NDC"].Push("device: '" + this.SerialNumber + "'"))
        {
            // The context fixes the graph group and resource keys. It also owns the local store
            // used by every later step, including the cleanup in the catch block.
            var ctx = FileSyncContext.ForGraphs(this.SerialNumber!);
            try
            {
                ReportGraphTaskProgress(0, (string)StringLocalizer["GraphRetrieval_StartGraphRetrievalProcess"]);
                Logger.LogInformation("Retrieving graphs from device");

                Logger.LogDebug("Retrieving device 'ATFileSystemITF' interface");
                var fileSystemItf = GetCompatibleInterfaceOrDefault<IFileSystemAtInterface>();
                if (fileSystemItf == null)
                {
                    Logger.LogError("Interface 'ATFileSystemITF' not found");
                    e.Result = CreateErrorGraphTaskCompletedResult((string)StringLocalizer["AlertUser_GraphRetrievalFSInterfaceNotFound"]);
                    return;
                }

                Logger.LogDebug("Retrieving device 'ATGraphITF' interface");
                var graphItf = GetCompatibleInterfaceOrDefault<IGraphAtInterface>();
                // A device without a compatible graph interface is treated as having nothing to
                // sync, so this path ends in success rather than error.
                if (graphItf == null)
                {
                    Logger.LogInformation("Interface 'ATGraphITF' not found, nothing to do on graphs");
                    e.Result = CreateSuccessGraphTaskCompletedResult((string)StringLocalizer["AlertUser_GraphRetrievalGraphInterfaceNotFound"]);
                    return;
                }

                ReportGraphTaskProgress(0, (string)StringLocalizer["GraphRetrieval_RetrieveGraphFilesCount"]);

                Logger.LogDebug("Retrieving graph files count");
                // The graph group is selected before the count is read and before SaveFilesLocally
                // selects files by index.
                var selectFileSystemGroupSucceeded = fileSystemItf.SelectGroup(ctx.Group);
                if (!selectFileSystemGroupSucceeded)
                {
                    Logger.LogError("Cannot select group GRAPH (5)");
                    e.Result = CreateErrorGraphTaskCompletedResult((string)StringLocalizer["AlertUser_GraphRetrievalGraphGroupNotSelected"]);
                    return;
                }

                var getGraphFilesCountSucceeded = graphItf.GetFileCount(out ushort graphFilesCount);
                if (!getGraphFilesCountSucceeded)
                {
                    Logger.LogError("Cannot retrieve graph files count");
                    e.Result = CreateErrorGraphTaskCompletedResult((string)StringLocalizer["AlertUser_GraphRetrievalNoGraphCounter"]);
                    return;
                }
                Logger.LogInformation($"{graphFilesCount} graph files found on device");

                if (graphFilesCount == 0)
                {
                    Logger.LogInformation("No graphs to be saved");
                    e.Result = CreateSuccessGraphTaskCompletedResult((string)StringLocalizer["AlertUser_GraphRetrievalNoGraph"]);
                    return;
                }

                // The hash checker is optional. It stays null when the device has no compatible
                // job-hash interface or when the lookup throws; the exception is only logged, and
                // SaveFilesLocally then never re-extracts a file.
                HashJobChecker? hashJob = null;

                try
                {
                    var jobHashItf = this.GetCompatibleInterfaceOrDefault<IJobHashAtInterface>();
                    if (jobHashItf != null)
                    {
                        hashJob = new HashJobChecker(jobHashItf);
                    }
                }
                catch (Exception exc)
                {
                    Logger.LogInformation(exc.Message);
                }

                Logger.LogDebug("Saving graphs locally");
                (bool saveSuccess, var saveError) = SaveFilesLocally(ctx, graphFilesCount, fileSystemItf, CreateGraphFileInformationReader(graphItf), hashJob, out var emptyFile, out var retrieved);
                if (!saveSuccess)
                {
                    // A failed save can leave partial files in the store, so the store is emptied
                    // before the error result is set.
                    CleanupLocalDirectory(ctx);

                    Logger.LogError("Failed to save graphs locally");
                    e.Result = CreateErrorGraphTaskCompletedResult(saveError);
                    return;
                }

                if (emptyFile >0)
                {
                    Logger.LogError($"{emptyFile} empty graph files detected!");
                }

                // Trimming and filtering act only on the local store. Afterwards fileCount is the
                // number of graphs left to send, which can be lower than graphFilesCount because
                // of empty entries and dropped files.
                TrimTrailingNulBytes(ctx);
                var dropOtherDeviceCount = DropGraphsFromAnotherDevice(ctx);
                var fileCount = ctx.Store.GetFileCount();
                if (fileCount == 0)
                {
                    CleanupLocalDirectory(ctx);
                    Logger.LogInformation("No graph to be sent to server");
                    // When every saved graph was dropped as foreign, the result is still a
                    // success, with the dropped count in the message.
                    e.Result = dropOtherDeviceCount > 0
                        ? CreateSuccessGraphTaskCompletedResult(string.Format((string)StringLocalizer["AlertUser_GraphRetrievalForeignSerialNumber"], dropOtherDeviceCount.ToString()))
                        : CreateSuccessGraphTaskCompletedResult((string)StringLocalizer["AlertUser_GraphRetrievalNoGraph"]);
                    return;
                }

                Logger.LogInformation($"{retrieved} graph(s) grabbed from the device / {fileCount} to be sent");

                Logger.LogDebug("Sending graphs to cloud");
                // The worker thread blocks until the send task finishes; the sender's progress
                // still flows through ReportGraphTaskProgress.
                var send = graphsSenderAsync(this.SerialNumber!, ReportGraphTaskProgress);
                send.Wait();
                var filesSentSucceded = send.Result;

                var filesSent = filesSentSucceded.GetFilesReceived();
                Logger.LogInformation($"{filesSent} graph(s) sent to Mirelor");

                var jobsSettings = UserSettings.CurrentValue.Jobs;

                // The archive is written before the zero-sent check, so it is made even when
                // nothing was received.
                if (jobsSettings.ArchiveJobs)
                {
                    CreateArchive(ctx);
                }
                if (filesSent == 0)
                {
                    CleanupLocalDirectory(ctx);
                    Logger.LogError($"Failed to send graphs to server - 0 sent on {fileCount}");
                    e.Result = CreateErrorGraphTaskCompletedResult((string)StringLocalizer["AlertUser_GraphRetrievalFailedSendingToServer"]);
                    return;
                }

                Logger.LogDebug("Retrieving device 'ATJobFileManagement' interface");
                var fsJobItf = GetCompatibleInterfaceOrDefault<IJobFileManagementAtInterface>();
                var hasFsJob = fsJobItf is not null;
                // ForceJobsCleanup turns deletion on even when the user setting leaves it off.
                var deleteJobs = jobsSettings.DeleteJobs || ForceJobsCleanup;

                if (deleteJobs || hasFsJob)
                {
                    // If all jobs are sent we can execute a cleanup but while sync if not sent we need to remove file by file
                    //
                    if (filesSent == graphFilesCount && deleteJobs)
                    {
                        Logger.LogInformation("Full device cleanup!");
                        FullDeviceCleanup(ctx, fileSystemItf);
                    }
                    else
                    {
                        Logger.LogInformation($"Exported {filesSent} upon {graphFilesCount} graphs expected! Switching to unitary graph removal...");
                        if (hashJob?.GetInvalidFileRetrieved().Any() == true)
                        {
                            var invalidFileRetrieved = hashJob.GetInvalidFileRetrieved();
                            Logger.LogWarning($"{invalidFileRetrieved.Count} Invalid hashed graphs");
                        }

                        // Per-file cleanup needs the job-management interface. Without it, this
                        // branch leaves the device untouched.
                        if (fsJobItf is not null)
                        {
                            // The file list comes from the send status, which is given the
                            // invalid-hash files, or null when there is no checker. deleteAction
                            // chooses between deleting and marking as synced.
                            PartialDeviceCleanup(ctx: ctx, fsJob: fsJobItf, fileList: filesSentSucceded.ComputeFilesToRemove(hashJob?.GetInvalidFileRetrieved()), deleteAction: deleteJobs);
                        }
                    }
                }

                CleanupLocalDirectory(ctx);

                // The comparison is against fileCount (graphs left after filtering), not
                // graphFilesCount, so dropped foreign graphs do not count as a partial failure.
                if (filesSent != fileCount)
                {
                    // Cloud didn't receive all graphs
                    var errorMessage = string.Format((string)StringLocalizer["AlertUser_GraphRetrievalPartial"], filesSent.ToString(), (fileCount - filesSent).ToString());
                    Logger.LogError($"Failed to send graphs to server - {filesSent} sent on {fileCount}");
                    e.Result = CreateErrorGraphTaskCompletedResult(errorMessage);
                    return;
                }
                if (dropOtherDeviceCount > 0)
                {
                    var errorMessage = string.Format((string)StringLocalizer["AlertUser_GraphRetrievalForeignSerialNumber"], dropOtherDeviceCount.ToString());
                    Logger.LogInformation($"{filesSent} graph sent, {dropOtherDeviceCount} graph kept on device!");
                    e.Result = CreateSuccessGraphTaskCompletedResult(errorMessage);
                    return;
                }

                Logger.LogInformation("Graphs successfully retrieved / sent to server");
                e.Result = CreateSuccessGraphTaskCompletedResult((string)StringLocalizer["AlertUser_GraphRetrievalSuccess"]);
            }
            catch (Exception)
            {
                // Any exception, whether from device calls or the sender task, ends as a general
                // error after the local store is emptied; the exception itself is not logged here.
                CleanupLocalDirectory(ctx);
                e.Result = CreateErrorGraphTaskCompletedResult((string)StringLocalizer["AlertUser_GraphRetrievalGeneralException"]);
            }
        }
    }

    /// <summary>
    /// Remove trailing <c>\0</c> bytes from <c>ufv> = 49.50</c> collected graphs
    /// </summary>
    /// <param name="ctx">File context</param>
    private void TrimTrailingNulBytes(FileSyncContext ctx)
    {
        // Each file is read in full and rewritten in place only when RemoveTrailingEndOfString
        // shortened it; other files are left as they are.
        var files = ctx.Store.EnumerateFiles();
        
        foreach (var file in files)
        {
            var content = ctx.Store.GetFileContent(file);
            var trimmedContent = HashJobChecker.RemoveTrailingEndOfString(content);

            if (trimmedContent.Length != content.Length)
            {
                Logger!.LogDebug($"Graph file '{file.Name}' had {content.Length - trimmedContent.Length} trailing NUL byte(s), trimmed");
                File.WriteAllBytes(file.FullName, trimmedContent);
            } 
        }
    }

    /// <summary>
    /// Keep only graphs recorded by this device and remove in local directory the one made by another unit or not named as expected
    /// </summary>
    /// <param name="ctx">File context</param>
    /// <returns>Count of graph removed from sync list because recorded by another device or not named as expected</returns>
    private int DropGraphsFromAnotherDevice(FileSyncContext ctx)
    {
        int dropped = 0;
        // ToList takes a snapshot because files are deleted while the loop runs.
        var files = ctx.Store.EnumerateFiles().ToList();

        foreach (var file in files)
        {
            // A name that does not parse is handled like a foreign graph: the local copy is
            // deleted and counted. The device copy is not touched here.
            if (!GraphFileNameHelper.TryParse(file.Name, out var parsed))
            {
                Logger!.LogWarning($"Graph file '{file.Name}' does not follow the expected name pattern, kept on device");
                file.Delete();
                dropped++;
                continue;
            }

            // Serial numbers are compared after trimming and ignoring case, so 'ab12 ' matches
            // 'AB12'.
            if (!string.Equals(parsed.SerialNumber.Trim(), this.SerialNumber!.Trim(), StringComparison.OrdinalIgnoreCase))
            {
                Logger!.LogWarning($"Graph file '{file.Name}' was recorded by '{parsed.SerialNumber}' and not by '{this.SerialNumber}', kept on device");
                file.Delete();
                dropped++;
            }
        }

        return dropped;
    }
    
    /// <summary>
    /// Starts graph sync on a new BackgroundWorker and returns at once; the outcome arrives only
    /// through OnBackgroundTaskCompleted. If a worker is busy, the call does nothing and raises no
    /// event. In boot mode it raises a started event and an immediate error completion without
    /// creating a worker.
    /// </summary>
    public virtual Task SynchronizeGraphsAsync(Func<string, Action<int, string>, Task<FileSentStatus>> graphsSenderAsync)
    {
        if (this.BackgroundWorker?.IsBusy == true)
        {
            return Task.CompletedTask;
        }
        if(this.IsInBoot)
        {
            this.NotifyBackgroundTaskStarted(BackgroundTaskType.SynchronizeGraphs, true);
            this.NotifyBackgroundTaskCompleted(new CompletedBackgroundTaskResult()
            {
                BackgroundTaskType = BackgroundTaskType.SynchronizeGraphs,
                Error = "Device task not supported in boot mode"
            });
            return Task.CompletedTask;
        }

        this.BackgroundWorker = new();
        this.BackgroundWorker.WorkerReportsProgress = true;
        // Handlers are attached before RunWorkerAsync so no event is missed. RunWorkerCompleted
        // disposes this worker and forwards e.Result.
        this.BackgroundWorker.DoWork += new DoWorkEventHandler(SynchronizeGraphs);
        this.BackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted);
        this.BackgroundWorker.ProgressChanged += new ProgressChangedEventHandler(WorkerProgressChanged);

        this.NotifyBackgroundTaskStarted(BackgroundTaskType.SynchronizeGraphs, true);

        this.BackgroundWorker.RunWorkerAsync(graphsSenderAsync);

        return Task.CompletedTask; // Not awaiting give result thru backgroundWorker event
    }

    #endregion
}
