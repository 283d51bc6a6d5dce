/*
 * Updates device firmware and databases on a background worker. UpdateDeviceAsync packs the
 * downloader and the history sender into BgWorkerUpdateDoWorkArgs. UpdateDevice downloads the
 * files, picks a software update, then a database update, by matching FromVersion to the device's
 * current versions, and runs UpdateSoftware before UpdateDatabase. Both share UpdateCommonPart,
 * which reads zones from the archive, gets the packet size and calls FlashDevice. Failures are
 * raised as UpdateErrorException, which UpdateDevice turns into the task result and a failed
 * history line; the downloaded files are deleted once the download succeeded.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using log4net;
using Zalvimex.Modbus.Shared.Interfaces.AtInterfaces;
using Zalvimex.Modbus.Shared.Models;
using Zalvimex.Modbus.Shared.Models.DTOs.UpdateAtInterface;
using Zalvimex.Modbus.Shared.Models.Enums;
using Zalvimex.Modbus.Shared.Models.Events;
using Zalvimex.Modbus.Shared.Models.Updates;

namespace Zalvimex.Modbus.AtDevices;

public abstract partial class BaseAtDevice
{
    /// <summary>
    /// Logs on construction, with the caller name and line filled in through CallerMemberName and
    /// CallerLineNumber. Message holds serverError, and UserError holds the text shown to the user.
    /// </summary>
    public class UpdateErrorException : Exception
    {
        public string? UserError { get; protected set; }

        public UpdateErrorException(ILogger logger, string serverError, string userError,
            [CallerMemberName] string callerName = "", [CallerLineNumber] int callerLine = 0) : base(serverError)
        {
            logger.LogError($"{callerName}:{Convert.ToString(callerLine)} {serverError}; End user error: {userError}");
            UserError = userError;
        }
    }

    #region Updates

    /// <summary>
    /// Carries both delegates and the optional specific file through RunWorkerAsync into
    /// UpdateDevice.
    /// </summary>
    internal class BgWorkerUpdateDoWorkArgs
    {
        public required Func<IAtDevice, Action<int, string, bool>, UpdateFile?, Task<(bool Success, List<UpdateFile> updateFilesDownloaded)>> UpdatesDownloader { get; set; }
        public required Func<UpdateFile?, string, bool, string, Task<bool>> UpdateHistoryLineSender { get; set; }
        public UpdateFile? SpecificUpdateFile { get; set; }
    }

    protected virtual void ReportUpdateTaskProgress(int progress, string message, bool notifyUser = false)
    {
        BackgroundTaskProgress(BackgroundTaskType.UpdateDevice, progress, message, notifyUser: notifyUser);
    }

    protected virtual CompletedBackgroundTaskResult CreateErrorUpdateTaskCompletedResult(string error)
    {
        return new CompletedBackgroundTaskResult()
        {
            BackgroundTaskType = BackgroundTaskType.UpdateDevice,
            Error = error
        };
    }

    protected virtual CompletedBackgroundTaskResult CreateSuccessUpdateTaskCompletedResult(string successMessage)
    {
        return new CompletedBackgroundTaskResult()
        {
            BackgroundTaskType = BackgroundTaskType.UpdateDevice,
            SuccessMessage = successMessage
        };
    }

    /// <summary>
    /// Writes every zone in packet-sized blocks at zone start plus offset. zoneOffset is the
    /// offset inside the current zone and totalFlashedSize the running total used for progress, which
    /// runs from 20 to 95 %. A block size of zero moves to the next zone.
    /// </summary>
    private void FlashDevice(ZonesDevice zonesDevice, ushort packetSize)
    {
        bool isInFakeFlash = false;

        uint totalFlashedSize = 0;
        uint zoneOffset = 0;
        byte zoneN = 0;
        uint fileSize = zonesDevice.GetTotalDataSize();

        var updateITF = this.GetCompatibleInterfaceOrDefault<IUpdateAtInterface>();
        if (updateITF == null)
        {
            throw new UpdateErrorException(Logger, "Error retrieving interface 'CATMajITF'", (string)StringLocalizer["AlertUser_FailedToStartFlashDeviceStep"]);
        }

        while (true)
        {
            // zoneN is out of range here only when the zone count is zero from the start, because
            // the increment branch breaks as soon as the last zone is passed; that case throws.
            if (zoneN < zonesDevice.GetZonesCount())
            {
                // The block is the packet size or what remains of the zone. Example: zone length
                // 70 and packet 32 give blocks of 32, 32 and 6, then 0, which moves to the next
                // zone. A packet size of 0 makes every block 0, so zones are passed without
                // writing anything.
                uint blockSize = (zonesDevice.GetZoneLength(zoneN) - zoneOffset) >= packetSize ? packetSize : zonesDevice.GetZoneLength(zoneN) - zoneOffset;

                if (blockSize != 0)
                {
                    bool writeSuccess = true;
                    if (!isInFakeFlash)
                    {
                        var bytes = new byte[blockSize];
                        Array.Copy(zonesDevice.GetDataZone(zoneN), zoneOffset, bytes, 0, blockSize);

                        // The device address is the zone start plus the offset already written
                        // inside that zone.
                        writeSuccess = updateITF.WriteMemory(zonesDevice.GetStartZone(zoneN) + zoneOffset, bytes, Convert.ToInt32(blockSize));
                    }


                    if (writeSuccess)
                    {
                        zoneOffset += blockSize;
                        totalFlashedSize += blockSize;
                        double dWritePercent = (double)totalFlashedSize / (double)fileSize;
                        // Example: 500 of 1000 bytes flashed gives 20 + 0.5 * 75 = 57.5, truncated
                        // to 57.
                        int intProgress = (int)(20 + (dWritePercent * 75));
                        this.ReportUpdateTaskProgress(intProgress, (string)StringLocalizer["Update_ReportWriteMemoryZoneProgress", zoneN + 1, zonesDevice.GetZonesCount(), totalFlashedSize, fileSize], notifyUser: false);
                        Logger.LogDebug($"Writing zone {zoneN + 1} / {zonesDevice.GetZonesCount()} : {totalFlashedSize} bytes / {fileSize} bytes");
                    }
                    else
                    {
                        throw new UpdateErrorException(Logger, "Error writing device memory", (string)StringLocalizer["AlertUser_FailedToWriteToMemoryDevice"]);
                    }
                }
                else
                {
                    zoneN++;
                    zoneOffset = 0;

                    if (zoneN >= zonesDevice.GetZonesCount())
                    {
                        break;
                    }
                }
            }
            else
            {
                throw new UpdateErrorException(Logger, "Error loading zones to device", (string)StringLocalizer["AlertUser_FailToLoadZones"]);
            }
        }
    }

    private bool GetPacketSize(out ushort packetSize)
    {
        Logger.LogDebug("Retrieving device packet size");
        // 32 stays in packetSize when the interface or GetInfo fails, and UpdateCommonPart flashes
        // with that value.
        packetSize = 32;

        var updateITF = this.GetCompatibleInterfaceOrDefault<IUpdateAtInterface>();
        if (updateITF == null)
        {
            Logger.LogWarning("Error retrieving interface 'CATMajITF'");
            return false;
        }

        bool success = updateITF.GetInfo(out UpdateInformationDTO updateInfo);
        if (!success)
        {
            Logger.LogWarning("Error retrieving ITF_MAJ_INFO from device");
            return false;
        }

        packetSize = updateInfo.fBlockSize;
        return true;
    }

    protected virtual void UpdateCommonPart(UpdateFile update)
    {
        // Retrieve updates parameters before flashing
        //
        this.ReportUpdateTaskProgress(15, (string)StringLocalizer["Update_RetrieveFileMemoryZones"]);
        // Zones are read from the archive before anything is written. On failure the user message
        // names ToVersion, or UNKNOWN when it is null.
        if(update.GetZonesFromArchiveFile(out ZonesDevice? zones)== false)
        {
            throw new UpdateErrorException(Logger, "Error retrieving firmware zones from archive file",
                (string)StringLocalizer["AlertUser_UpdateCorruptedFileError", update.ToVersion ?? "UNKNOWN"]);
        }

        this.ReportUpdateTaskProgress(19, "Retrieving device packet size");
        // A failed packet-size read is only a warning; flashing continues with the fallback size.
        if (this.GetPacketSize(out ushort packetSize)==false)
        {
            Logger.LogWarning("Failed to get device updates infos (packet size)");
        }
        this.ReportUpdateTaskProgress(20, "Flashing device");
        Logger.LogDebug("Starting to flash device with new version");
        this.FlashDevice(zones, packetSize);
        Logger.LogDebug("Device successfully flashed");
    }

    /// <summary>
    /// Starts CheckReadyDevice on its own worker, separate from this.BackgroundWorker, which is
    /// normally busy with the caller's task. Progress events are dropped; only the completion
    /// handler eh sees the result.
    /// </summary>
    protected virtual void UpdateWaitForReady(RunWorkerCompletedEventHandler eh)
    {
        var newWorker = new BackgroundWorker();
        newWorker.WorkerReportsProgress = true;
        newWorker.DoWork += new DoWorkEventHandler(CheckReadyDevice);
        newWorker.ProgressChanged += (object? o, ProgressChangedEventArgs e) =>
        {
        };
        newWorker.RunWorkerCompleted += eh;

        newWorker.RunWorkerAsync();
    }

    protected virtual void SpecificDatabaseUpdatePart()
    {
        this.ReportUpdateTaskProgress(98, (string)StringLocalizer["Update_ValidateDatabaseInstallation"]);
        // Time to invalid sdcard hastable (200L / 25L)
        // Some device use different write timing
        Thread.Sleep(2 * 1000);
        if (!DatabaseWriteMemoryACK())
        {
            throw new UpdateErrorException(Logger, "Failed to beep device after flash", (string)StringLocalizer["AlertUser_DeviceDoesNotAckDatabase"]);
        }
    }

    /// <summary>
    /// A null update means no software file matched, and nothing happens. Otherwise the device goes
    /// to boot mode, is flashed, and returns to application mode, then a success history line is
    /// sent. The returned history task is not awaited.
    /// </summary>
    protected virtual void UpdateSoftware(UpdateFile? update, Func<UpdateFile?, string, bool, string, Task<bool>> updateHistoryLineSender)
    {
        if (update == null)
        {
            return;
        }

        Logger.LogInformation("Start software update");

        this.EnterBootMode(
              onError: () => { throw new UpdateErrorException(Logger, "Device does not reconnect in expected time after entering boot mode", (string)StringLocalizer["AlertUser_DeviceDoesNotReconnectInBootMode"]); }
            , reportProgressBefore: (message) => this.ReportUpdateTaskProgress(10, message, notifyUser: false)
            , reportProgressAfter: (message) => this.ReportUpdateTaskProgress(12, message, notifyUser: false)
        );

        this.UpdateCommonPart(update);

        this.EnterAppMode(
              onError: () => { throw new UpdateErrorException(Logger, "Device does not reconnect in expected time after entering application mode", (string)StringLocalizer["AlertUser_DeviceDoesNotReconnectInAppMode"]);}
            , reportProgressBefore: (message) => this.ReportUpdateTaskProgress(95, message, notifyUser: false)
            , reportProgressAfter: (message) => this.ReportUpdateTaskProgress(98, message, notifyUser: false)
        );
        updateHistoryLineSender(update, this.SerialNumber!, true, string.Empty);

        this.ReportUpdateTaskProgress(100, (string)StringLocalizer["Update_SoftwareUpdateSuccess"], notifyUser: true);
    }

    /// <summary>
    /// Flashes in the current mode, with no boot or application jump, then waits for the database
    /// acknowledgement.
    /// </summary>
    protected virtual void UpdateDatabase(UpdateFile? update, Func<UpdateFile?, string, bool, string, Task<bool>> updateHistoryLineSender)
    {
        if (update == null)
        {
            return;
        }

        Logger.LogInformation("Start database update");

        this.UpdateCommonPart(update);

        this.SpecificDatabaseUpdatePart();

        updateHistoryLineSender(update, this.SerialNumber!, true, string.Empty);

        this.ReportUpdateTaskProgress(100, (string)StringLocalizer["Update_DatabaseUpdateSuccess"], notifyUser: true);
    }

    protected virtual void UpdateDevice(object? sender, DoWorkEventArgs e)
    {
        var workerArgs = (BgWorkerUpdateDoWorkArgs?)e.Argument;
        // Use the log4net ThreadContext to set device context for all logs in this thread
        using (ThreadContext.Stacks["NDC"].Push("device: '" + this.SerialNumber + "'"))
        {
            // Blocks the worker thread until the download completes. A failed download returns
            // before the try, so no downloaded file is deleted here.
            var download = workerArgs!.UpdatesDownloader.Invoke(this, this.ReportUpdateTaskProgress, workerArgs.SpecificUpdateFile); /* specificUpdateFile meant to be null, will be set by the downloader itself */
            download.Wait();
            var (success, updateFileDownloaded) = download.Result;
            if (success == false)
            {
                e.Result = this.CreateErrorUpdateTaskCompletedResult((string)StringLocalizer["Update_FailedToDownloadUpdates"]);
                return;
            }

            UpdateFile? update = null;

            try
            {
                // The software file is the one whose FromVersion equals SoftwareVersion, and the
                // database file the one matching FirstDatabaseVersion. update keeps the last
                // chosen file, so the catch blocks record the step that failed, or null.
                update = updateFileDownloaded.FirstOrDefault(u => u.FromVersion == this.SoftwareVersion);
                this.UpdateSoftware(update, workerArgs.UpdateHistoryLineSender);
                update = updateFileDownloaded.FirstOrDefault(u => u.FromVersion == this.FirstDatabaseVersion);
                this.UpdateDatabase(update, workerArgs.UpdateHistoryLineSender);

                e.Result = this.CreateSuccessUpdateTaskCompletedResult((string)StringLocalizer["Update_DeviceWasUpdated"]);
            }
            catch (UpdateErrorException ex)
            {
                // UpdateErrorException has already logged itself. Its UserError goes to the result
                // and its Message to the history line.
                e.Result = this.CreateErrorUpdateTaskCompletedResult(ex.UserError ?? "UNKNOWN USER ERROR");
                workerArgs.UpdateHistoryLineSender(update, this.SerialNumber!, false, ex.Message);
            }
            catch (Exception ex)
            {
                e.Result = this.CreateErrorUpdateTaskCompletedResult(ex.Message);
                workerArgs.UpdateHistoryLineSender(update, this.SerialNumber!, false, ex.Message);
            }
            finally
            {
                // Runs whether the update steps succeed or throw.
                foreach (var updateFile in updateFileDownloaded)
                {
                    updateFile.DeleteUpdateFile();
                }
            }
        }
    }

    public virtual Task UpdateDeviceAsync(
          Func<IAtDevice, Action<int, string, bool>, UpdateFile?, Task<(bool Success, List<UpdateFile> updateFilesDownloaded)>> updatesDownloader
        , Func<UpdateFile?, string, bool, string, Task<bool>> updateHistoryLineSender
        , UpdateFile? specificUpdateFile /* specificUpdateFile meant to be null, null set by the downloader itself */
    )
    {
        if (this.BackgroundWorker?.IsBusy == true)
        {
            return Task.CompletedTask;
        }

        if(this.IsInBoot)
        {
            this.NotifyBackgroundTaskStarted(BackgroundTaskType.UpdateDevice, true);
            this.NotifyBackgroundTaskCompleted(new CompletedBackgroundTaskResult()
            {
                BackgroundTaskType = BackgroundTaskType.UpdateDevice,
                Error = "Device task not supported in boot mode"
            });
            return Task.CompletedTask;
        }

        this.BackgroundWorker = new();
        this.BackgroundWorker.WorkerReportsProgress = true;
        this.BackgroundWorker.DoWork += new DoWorkEventHandler(UpdateDevice);
        this.BackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted);
        this.BackgroundWorker.ProgressChanged += new ProgressChangedEventHandler(WorkerProgressChanged);

        // The started event is raised with handleDisconnect false, unlike the other fixed task
        // starts in these files.
        this.NotifyBackgroundTaskStarted(BackgroundTaskType.UpdateDevice, false);

        var args = new BgWorkerUpdateDoWorkArgs()
        {
            UpdatesDownloader = updatesDownloader,
            UpdateHistoryLineSender = updateHistoryLineSender,
            SpecificUpdateFile = specificUpdateFile
        };
        this.BackgroundWorker.RunWorkerAsync(args);

        return Task.CompletedTask; // Not awaiting give result thru backgroundWorker event
    }

    #endregion
}
