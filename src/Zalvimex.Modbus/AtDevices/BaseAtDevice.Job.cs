/*
 * Pulls the job files from the tool into a local store, sends them to the cloud through a sender
 * delegate supplied by the caller, then marks or deletes them on the device and empties the local
 * store. SynchronizeJobsAsync checks that no task is running and that the device is not in boot
 * mode, then starts a BackgroundWorker whose DoWork is SynchronizeJobs, passing the sender as the
 * worker argument. SynchronizeJobs works on one FileSyncContext for jobs, which it shares with
 * SaveFilesLocally, CreateArchive, the two device cleanups and CleanupLocalDirectory. Each return
 * path and the catch set e.Result, which RunWorkerCompleted casts to report completion.
 */
using System.ComponentModel;
using Zalvimex.Modbus.Constants;
using Zalvimex.Modbus.Helpers;
using Zalvimex.Modbus.Shared.Interfaces.AtInterfaces;
using Zalvimex.Modbus.Shared.Models;
using Zalvimex.Modbus.Shared.Models.DTOs.FileSystemAtInterface;
using Zalvimex.Modbus.Shared.Models.DTOs.JobFileManagementAtInterface;
using Zalvimex.Modbus.Shared.Models.Enums;
using Zalvimex.Modbus.Shared.Models.Enums.JobFileManagement;
using Zalvimex.Modbus.Shared.Models.Files;
using log4net;
using Zalvimex.Common.Shared.Configuration;
using Zalvimex.Modbus.FileSync;
using Zalvimex.Modbus.Services;

namespace Zalvimex.Modbus.AtDevices;

public abstract partial class BaseAtDevice
{
#region Public Methods protected part
    /// <summary>
    /// Relies on BackgroundWorker being set, since BackgroundTaskProgress calls its ReportProgress;
    /// job progress messages never notify the user.
    /// </summary>
    protected virtual void ReportJobTaskProgress(int progress, string message)
    {
        BackgroundTaskProgress(BackgroundTaskType.SynchronizeJobs, progress, message, notifyUser: false);
    }

    /// <summary>
    /// The SynchronizeJobs task type lets listeners tell a job completion apart from graph or
    /// update completions on the same event.
    /// </summary>
    protected virtual CompletedBackgroundTaskResult CreateErrorJobTaskCompletedResult(string error)
    {
        return new CompletedBackgroundTaskResult()
        {
            BackgroundTaskType = BackgroundTaskType.SynchronizeJobs,
            Error = error
        };
    }

    protected virtual CompletedBackgroundTaskResult CreateSuccessJobTaskCompletedResult(string successMessage)
    {
        return new CompletedBackgroundTaskResult()
        {
            BackgroundTaskType = BackgroundTaskType.SynchronizeJobs,
            SuccessMessage = successMessage
        };
    }

    /// <summary>
    /// Job files have no separate original name, so the device name fills both fields.
    /// </summary>
    private static TryReadFileInformation CreateJobFileInformationReader(IFileSystemAtInterface fsItf)
    {
        // Each out is reset first, because C# requires every out parameter to be assigned before
        // the early false return.
        return (out string fileName, out uint fileSize, out string originalFileName) =>
        {
            fileName = string.Empty;
            fileSize = 0;
            originalFileName = string.Empty;

            if (!fsItf.GetSelectedFileInformation(out FileInformationDTO selectedFileInfos))
            {
                return false;
            }

            fileName = selectedFileInfos.fName;
            fileSize = selectedFileInfos.fSize;
            // Filling the original name with the device name means PartialDeviceCleanup's lookup
            // in OriginalNameByFileName gives back the same name it received.
            originalFileName = selectedFileInfos.fName;
            return true;
        };
    }

    /// <summary>
    /// Same flow as graphs except that empty files are subtracted from the expected totals and
    /// partial delivery is measured against the files actually retrieved.
    /// </summary>
    protected virtual void SynchronizeJobs(object? sender, DoWorkEventArgs e)
    {
        // The cast matches the delegate that SynchronizeJobsAsync hands to RunWorkerAsync; it is
        // later called with the serial number and ReportJobTaskProgress.
        var jobsSenderAsync = (Func<string, Action<int, string>, Task<FileSentStatus>>)e.Argument!;

        // Use the log4net ThreadContext to set device context for all logs in this thread
        using (ThreadContext.Stacks["NDC"].Push("device: '" + this.SerialNumber + "'"))
        {
            // Created outside the try so that the catch can still empty this context's local
            // store.
            var ctx = FileSyncContext.ForJobs(this.SerialNumber!);
            
            try
            {
                ReportJobTaskProgress(0, (string)StringLocalizer["JobRetrieval_StartJobRetrievalProcess"]);
                Logger.LogInformation("Retrieving jobs from device");

                Logger.LogDebug("Retrieving device 'ATFileSystemITF' interface");
                var fileSystemItf = GetCompatibleInterfaceOrDefault<IFileSystemAtInterface>();
                if (fileSystemItf == null)
                {
                    Logger.LogError("Interface 'ATFileSystemITF' not found");
                    // Job messages pass SerialNumber as a localizer argument, so the user text can
                    // name the device.
                    e.Result = CreateErrorJobTaskCompletedResult((string)StringLocalizer["AlertUser_JobRetrievalFSInterfaceNotFound", SerialNumber]);
                    return;
                }

                ReportJobTaskProgress(0, (string)StringLocalizer["JobRetrieval_RetrieveJobFilesCount"]);

                Logger.LogDebug("Retrieving job files count");
                // Unlike graphs, the job count is read for a group passed as an argument, without
                // selecting it first.
                var getFilesCountSucceded = fileSystemItf.GetFileCount(ctx.Group, out ushort fileCount);
                if (!getFilesCountSucceded)
                {
                    Logger.LogError("Cannot retrieve job files count");
                    e.Result = CreateErrorJobTaskCompletedResult((string)StringLocalizer["AlertUser_JobRetrievalNoJobCounter", SerialNumber]);
                    return;
                }
                Logger.LogInformation($"{fileCount} job files found on device");

                // Ends before SaveFilesLocally starts the store, so there is nothing local to
                // clean.
                if (fileCount == 0)
                {
                    Logger.LogInformation("No jobs to be saved");
                    e.Result = CreateSuccessJobTaskCompletedResult((string)StringLocalizer["AlertUser_JobRetrievalNoJob", SerialNumber]);
                    return;
                }

                HashJobChecker? hashJob = null;

                // The hash checker is optional: an exception is logged at information level and
                // the run goes on with a null checker, which the later calls accept through the
                // null-conditional operator.
                try
                {
                    var jobHashItf = this.GetCompatibleInterfaceOrDefault<IJobHashAtInterface>();
                    if (jobHashItf != null)
                    {
                        hashJob = new HashJobChecker(jobHashItf, true);
                    }
                }
                catch (Exception exc)
                {
                    Logger.LogInformation(exc.Message);
                }

                Logger.LogDebug("Saving jobs locally");
                // emptyFile counts the nameless or zero-size files; retrieved counts every index
                // walked, empty files included.
                var fileInformationReader = CreateJobFileInformationReader(fileSystemItf);
                (bool saveSuccess, var saveError) = SaveFilesLocally(ctx, fileCount, fileSystemItf, fileInformationReader, hashJob, out var emptyFile, out var retrieved);
                if (!saveSuccess)
                {
                    CleanupLocalDirectory(ctx);

                    Logger.LogError("Failed to save jobs locally");
                    e.Result = CreateErrorJobTaskCompletedResult(saveError);
                    return;
                }

                // With 10 files on the tool of which 2 are empty, all 10 are walked and counted as
                // retrieved; expected and exportable both become 8.
                ushort expectedFiles = fileCount;
                ushort fileExportable = retrieved;
                if (emptyFile > 0)
                {
                    // Handle empty files
                    expectedFiles -= emptyFile;
                    // Cannot go below zero, because SaveFilesLocally raises emptyFile at most once
                    // for each index it counts in retrieved.
                    fileExportable -= emptyFile;
                    Logger.LogError($"{emptyFile} empty files detected! Nb job to handle ==> {expectedFiles} ");
                }

                // Only empty files were found, so nothing is sent and an error lists the empty
                // files left on the tool.
                if (fileExportable <= 0)
                {
                    CleanupLocalDirectory(ctx);
                    Logger.LogError("No job grabbed from device");
                    string error = emptyFile > 0
                        ? string.Format((string)StringLocalizer["AlertUser_JobRetrievalEmptyJobRemainingOnDevice"], emptyFile.ToString())
                        : (string)StringLocalizer["AlertUser_JobRetrievalNoJob", SerialNumber];
                    e.Result = CreateErrorJobTaskCompletedResult(error);
                    return;
                }

                Logger.LogInformation($"{retrieved} job(s) grabbed from the device / {fileExportable} not empty");

                Logger.LogDebug("Sending jobs to cloud");
                var send = jobsSenderAsync(this.SerialNumber!, ReportJobTaskProgress);
                // Blocks the worker thread until the upload finishes; a faulted task makes Wait
                // throw an AggregateException, which ends in the general error result below.
                send.Wait();
                var filesSentSucceded = send.Result;

                var filesSent = filesSentSucceded.GetFilesReceived();
                Logger.LogInformation($"{filesSent} job(s) sent to Mirelor");

                var jobsSettings = UserSettings.CurrentValue.Jobs;

                // The archive is written before the zero-sent exit, so the pulled jobs survive in
                // the archive even though CleanupLocalDirectory then deletes the working copies.
                if (jobsSettings.ArchiveJobs)
                {
                    CreateArchive(ctx);
                }
                if (filesSent == 0)
                {
                    CleanupLocalDirectory(ctx);
                    Logger.LogError($"Failed to send jobs to server - {filesSent} sent on {retrieved}");
                    e.Result = CreateErrorJobTaskCompletedResult((string)StringLocalizer["AlertUser_JobRetrievalFailedSendingToServer"]);
                    return;
                }

                Logger.LogDebug("Retrieving device 'ATJobFileManagement' interface");
                var fsJobItf = GetCompatibleInterfaceOrDefault<IJobFileManagementAtInterface>();
                var hasFsJob = fsJobItf is not null;
                // ForceJobsCleanup turns deletion on even when the user setting leaves jobs on the
                // tool.
                var deleteJobs = jobsSettings.DeleteJobs || ForceJobsCleanup;

                // When deletion is off and the device has no per-file management, the tool is left
                // untouched.
                if (deleteJobs || hasFsJob)
                {
                    // If all jobs are sent we can execute a cleanup but while sync if not sent we need to remove file by file
                    //
                    if (filesSent == fileCount && deleteJobs)
                    {
                        // Full cleanup needs filesSent to equal the device count including empty
                        // files; with 10 files, 2 empty and 8 sent, 8 differs from 10 and the
                        // per-file path runs instead.
                        Logger.LogInformation("Full device cleanup!");
                        FullDeviceCleanup(ctx, fileSystemItf);
                    }
                    else
                    {
                        Logger.LogInformation($"Exported {filesSent}, {retrieved} upon {fileCount} jobs expected! Switching to unitary job removal...");
                        if (hashJob?.GetInvalidFileRetrieved().Any() == true)
                        {
                            var invalidFileRetrieved = hashJob.GetInvalidFileRetrieved();
                            Logger.LogWarning($"{invalidFileRetrieved.Count} Invalid hashed jobs");
                        }

                        // Without the file management interface, no per-file action happens even
                        // when deleteJobs is true.
                        if (fsJobItf is not null)
                        {
                            // ComputeFilesToRemove gets the invalid-hash list, or null when there
                            // is no checker; deleteAction selects DELETE instead of the SYNCED
                            // mark used for jobs.
                            PartialDeviceCleanup(ctx: ctx, fsJob: fsJobItf, fileList: filesSentSucceded.ComputeFilesToRemove(hashJob?.GetInvalidFileRetrieved()), deleteAction: deleteJobs);
                        }
                    }
                }

                // Runs before the result is chosen, so every remaining exit leaves the local store
                // empty.
                CleanupLocalDirectory(ctx);

                // Delivery is measured against the non-empty files; with 8 exportable and 6 sent,
                // the message reports 2 missing.
                if (filesSent != fileExportable)
                {
                    // Cloud didn't receive all non-empty jobs
                    var errorMessage = string.Format((string)StringLocalizer["AlertUser_JobRetrievalPartial"], SerialNumber, (fileExportable - filesSent).ToString());
                    Logger.LogError($"Failed to send jobs to server - {filesSent} sent on {fileExportable}");
                    e.Result = CreateErrorJobTaskCompletedResult(errorMessage);
                    return;
                }

                // Catches files that were walked but not counted; with the loop in
                // SaveFilesLocally, retrieved equals fileCount on success.
                if (retrieved < expectedFiles)
                {
                    // This message carries the full device count, empty files included, rather
                    // than the number sent.
                    var errorMessage = string.Format((string)StringLocalizer["AlertUser_JobRetrievalPartialFromDevice"], SerialNumber, fileCount.ToString());
                    Logger.LogError($"Failed to send jobs to server - {filesSent} sent on {fileCount}");
                    e.Result = CreateErrorJobTaskCompletedResult(errorMessage);
                    return;
                }

                // In read-only mode with per-file management available, files the cloud marked
                // erroneous stay on the tool and the run still succeeds with a quarantine message.
                if (!deleteJobs && hasFsJob)
                {
                    // We are in read-only mode, if there is some erroneous file we caught it here
                    var errFilesCount = filesSentSucceded.GetErroneousFiles();
                    // Erroneous files stay on the tool because only SYNCED marks were applied in
                    // read-only mode.
                    if (errFilesCount > 0)
                    {
                        var errorMessage = string.Format((string)StringLocalizer["AlertUser_JobRetrievalPartialQuarantine"], SerialNumber, errFilesCount.ToString());
                        Logger.LogInformation($"{filesSent} job sent, {errFilesCount} job kept on device!");
                        e.Result = CreateSuccessJobTaskCompletedResult(errorMessage);
                        return;
                    }
                }

                Logger.LogInformation("Jobs successfully retrieved / sent to server");
                // The success text also takes SerialNumber as its argument.
                e.Result = CreateSuccessJobTaskCompletedResult((string)StringLocalizer["AlertUser_JobRetrievalSuccess", SerialNumber]);
            }
            catch (Exception)
            {
                // Catches wrapped per-file errors from SaveFilesLocally and upload failures from
                // Wait; the user gets a generic localized message.
                CleanupLocalDirectory(ctx);
                e.Result = CreateErrorJobTaskCompletedResult((string)StringLocalizer["AlertUser_JobRetrievalGeneralException"]);
            }
        }
    }

    public virtual Task SynchronizeJobsAsync(Func<string, Action<int, string>, Task<FileSentStatus>> jobsSenderAsync)
    {
        // A call made while a task is running is dropped with no started or completed event.
        if (this.BackgroundWorker?.IsBusy == true)
        {
            return Task.CompletedTask;
        }
        // In boot mode, listeners still get a started and completed pair, carrying an error,
        // without any worker being created.
        if(this.IsInBoot)
        {
            this.NotifyBackgroundTaskStarted(BackgroundTaskType.SynchronizeJobs, true);
            this.NotifyBackgroundTaskCompleted(new CompletedBackgroundTaskResult()
            {
                BackgroundTaskType = BackgroundTaskType.SynchronizeJobs,
                Error = "Device task not supported in boot mode"
            });
            return Task.CompletedTask;
        }

        // A fresh worker is made for each run; RunWorkerCompleted disposes it before raising the
        // completion event.
        this.BackgroundWorker = new();
        this.BackgroundWorker.WorkerReportsProgress = true;
        this.BackgroundWorker.DoWork += new DoWorkEventHandler(SynchronizeJobs);
        this.BackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted);
        this.BackgroundWorker.ProgressChanged += new ProgressChangedEventHandler(WorkerProgressChanged);

        // Raised before RunWorkerAsync so that listeners see the start ahead of any progress
        // report; handleDisconnect is true here.
        this.NotifyBackgroundTaskStarted(BackgroundTaskType.SynchronizeJobs, true);

        // The sender delegate travels as the untyped worker argument and is cast back at the top
        // of SynchronizeJobs.
        this.BackgroundWorker.RunWorkerAsync(jobsSenderAsync);

        return Task.CompletedTask; // Not awaiting give result thru backgroundWorker event
    }

    #endregion
}
