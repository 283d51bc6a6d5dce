/*
 * Keeps a device in the ToolModes.Zalvimex mode and drives support operations on background
 * workers. CheckReadyDevice loops, using IsZalvimexMode and TrySetZalvimexMode, until the mode
 * interface reports that mode. It runs either from CheckReadyDeviceAsync or on the separate worker
 * that UpdateWaitForReady starts. The methods ending in BgWorker match the executor signature of
 * ExecuteSupportBackgroundTaskAsync: they throw on failure and return a result tagged with the
 * given task type. SynchronizeToolAsync runs SynchronizeDevice, which reads versions and
 * statistics, writes the sync date, then calls the sender with SetDeviceInternalsAfterConnected as
 * its callback.
 */
using System.ComponentModel;
using log4net;
using Zalvimex.Modbus.Helpers;
using Zalvimex.Modbus.Shared.Interfaces.AtInterfaces;
using Zalvimex.Modbus.Shared.Models;
using Zalvimex.Modbus.Shared.Models.DTOs.DeviceValidityAtInterface;
using Zalvimex.Modbus.Shared.Models.DTOs.UpdateAvailableAtInterface;
using Zalvimex.Modbus.Shared.Models.Enums;
using Zalvimex.Modbus.Shared.Models.Enums.ZalvimexModeAtInterface;
using Zalvimex.Modbus.Shared.Models.Events;
using Zalvimex.Modbus.Shared.Models.Updates;
using System.Threading;

namespace Zalvimex.Modbus.AtDevices;

public abstract partial class BaseAtDevice
{
    #region ZalvimexMode Methods

    /// <summary>
    /// A failed mode read counts as not being in the mode, so the caller attempts a switch.
    /// </summary>
    private bool IsZalvimexMode(IZalvimexModeAtInterface zalvimexModeITF)
    {
        var deviceZalvimexModeSuccess = zalvimexModeITF.ReadToolMode(out var deviceZalvimexMode);

        Logger.LogDebug($"Device '{SerialNumber}' current mode is: {deviceZalvimexModeSuccess}/{deviceZalvimexMode}");

        if (deviceZalvimexModeSuccess == false || deviceZalvimexMode != ToolModes.Zalvimex)
        {
            return false;
        }

        return true;
    }

    private bool TrySetZalvimexMode(IZalvimexModeAtInterface zalvimexModeITF)
    {
        Logger.LogDebug("Device '" + SerialNumber + "' attempt to switch to Zalvimex mode");

        bool toolModeSet = zalvimexModeITF.SetToolMode(ToolModes.Zalvimex);

        if (!toolModeSet)
        {
            Logger.LogError("Failed to put device '" + SerialNumber + "' in ZALVIMEX mode");
            return false;
        }

        return true;
    }

    #endregion ZalvimexMode Methods

    #region Background worker methods

    /// <summary>
    /// Loops until the tool reports ZALVIMEX mode, retrying the switch and sleeping
    /// WaitForReadyInSeconds between tries. There is no retry limit; the loop ends only on success,
    /// a missing interface or an exception.
    /// </summary>
    protected virtual void CheckReadyDevice(object? sender, DoWorkEventArgs e)
    {
        // Use the log4net ThreadContext to set device context for all logs in this thread
        using (ThreadContext.Stacks["NDC"].Push("DeviceReadiness: '" + this.SerialNumber + "'"))
        {
            // The setting is in seconds and is converted to milliseconds for Thread.Sleep, so 5
            // gives 5000.
            var waitingMillis = ToolSettings.CurrentValue.WaitForReadyInSeconds * 1000;
            int nbCheckingLoop = 0;
            try
            {
                while (true)
                {
                    // The interface is fetched on every pass, so the compatibility check runs
                    // again after each wait.
                    var zalvimexModeITF = this.GetCompatibleInterfaceOrDefault<IZalvimexModeAtInterface>();
                    if (zalvimexModeITF == null)
                    {
                        // No interface, consider the device already in application mode
                        e.Result = new CompletedBackgroundTaskResult()
                        {
                            BackgroundTaskType = BackgroundTaskType.CheckReadyStatus
                        };
                        return;
                    }

                    // Device should be in Zalvimex mode!! If not change mode...
                    if (!IsZalvimexMode(zalvimexModeITF))
                    {
                        var switchSuccess = TrySetZalvimexMode(zalvimexModeITF);

                        // A switch reported as successful is still confirmed by reading the mode
                        // back before the loop is left.
                        if (!switchSuccess || !IsZalvimexMode(zalvimexModeITF))
                        {
                            nbCheckingLoop++;
                            // Send progress for info
                            this.BackgroundTaskProgress(BackgroundTaskType.CheckReadyStatus, 0, (string)StringLocalizer["CheckReadyDevice_AttemptZalvimexModeCount", nbCheckingLoop], false);
                            Thread.Sleep(waitingMillis);
                            continue; // Start back from the first step
                        }
                    }
                    break;
                }

                Logger.LogInformation("Device is getting ready & synchronized");
                e.Result = new CompletedBackgroundTaskResult()
                {
                    BackgroundTaskType = BackgroundTaskType.CheckReadyStatus
                };
            }
            catch (Exception)
            {
                // Any exception ends the check with an error result naming the serial number.
                // WaitForReconnect treats a non-empty Error as not ready.
                e.Result = new CompletedBackgroundTaskResult()
                {
                    BackgroundTaskType = BackgroundTaskType.CheckReadyStatus,
                    Error = "General exception during readiness checker on '" + this.SerialNumber + "'"
                };
            }
        }
    }

    /// <summary>
    /// Uses the same start pattern as graph sync: a busy worker makes the call do nothing, and boot
    /// mode gives an immediate error completion. Otherwise CheckReadyDevice runs on a fresh worker
    /// with no argument.
    /// </summary>
    public virtual Task CheckReadyDeviceAsync()
    {
        if (this.BackgroundWorker?.IsBusy == true)
        {
            return Task.CompletedTask;
        }
        if(this.IsInBoot)
        {
            this.NotifyBackgroundTaskStarted(BackgroundTaskType.CheckReadyStatus, true);
            this.NotifyBackgroundTaskCompleted(new CompletedBackgroundTaskResult()
            {
                BackgroundTaskType = BackgroundTaskType.CheckReadyStatus,
                Error = "Device not requirering synchronisation in boot mode"
            });
            return Task.CompletedTask;
        }

        this.BackgroundWorker = new();
        this.BackgroundWorker.WorkerReportsProgress = true;
        this.BackgroundWorker.DoWork += new DoWorkEventHandler(CheckReadyDevice);
        this.BackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted);
        this.BackgroundWorker.ProgressChanged += new ProgressChangedEventHandler(WorkerProgressChanged);

        this.NotifyBackgroundTaskStarted(BackgroundTaskType.CheckReadyStatus, true);

        this.BackgroundWorker.RunWorkerAsync();

        return Task.CompletedTask; // Not awaiting give result thru backgroundWorker event
    }

    #endregion Background worker methods

    #region Protected methods

    /// <summary>
    /// Executor that puts the device in boot mode and waits args.TimeoutMs for it to come back,
    /// reporting progress at 40 and 80. A reconnect failure throws the localized message, which
    /// ExecuteSupportTask turns into the result Error.
    /// </summary>
    public CompletedBackgroundTaskResult EnterBootModeSupportBgWorker(BackgroundTaskType backgroundTaskType, BootModeSupportBgWorkerArgs args)
    {
        EnterBootMode(
              onError: () => { throw new Exception((string)StringLocalizer["AlertUser_DeviceDoesNotReconnectInBootMode"]); }
            , reportProgressBefore: (message) => BackgroundTaskProgress(backgroundTaskType, 40, message, notifyUser: false)
            , reportProgressAfter: (message) => BackgroundTaskProgress(backgroundTaskType, 80, message, notifyUser: false)
            , args.TimeoutMs
        );

        //Give result back
        return new CompletedBackgroundTaskResult()
        {
            BackgroundTaskType = backgroundTaskType
        };
    }

    /// <summary>
    /// Mirror of the boot-mode executor, using application mode and its own localized error.
    /// </summary>
    public CompletedBackgroundTaskResult EnterAppModeSupportBgWorker(BackgroundTaskType backgroundTaskType, AppModeSupportBgWorkerArgs args)
    {
        EnterAppMode(
              onError: () => { throw new Exception((string)StringLocalizer["AlertUser_DeviceDoesNotReconnectInAppMode"]); }
            , reportProgressBefore: (message) => BackgroundTaskProgress(backgroundTaskType, 40, message, notifyUser: false)
            , reportProgressAfter: (message) => BackgroundTaskProgress(backgroundTaskType, 80, message, notifyUser: false)
             , args.TimeoutMs
        );

        //Give result back
        return new CompletedBackgroundTaskResult()
        {
            BackgroundTaskType = backgroundTaskType
        };
    }

    /// <summary>
    /// Enters boot mode (default timeout), writes the serial number, then returns to application
    /// mode, reporting progress at 15, 30, 70 and 85. If the identification interface is missing or
    /// the write fails, the exception is thrown while still in boot mode, and this method makes no
    /// return to application mode.
    /// </summary>
    public CompletedBackgroundTaskResult ChangeSerialNumberBgWorker(BackgroundTaskType backgroundTaskType, ChangeSerialNumberBgWorkerArgs args)
    {
        EnterBootMode(
              onError: () => { throw new Exception((string)StringLocalizer["AlertUser_DeviceDoesNotReconnectInBootMode"]); }
            , reportProgressBefore: (message) => BackgroundTaskProgress(backgroundTaskType, 15, message, notifyUser: false)
            , reportProgressAfter: (message) => BackgroundTaskProgress(backgroundTaskType, 30, message, notifyUser: false)
        );

        // Actual operation
        var identificationITF = GetCompatibleInterfaceOrDefault<IIdentificationAtInterface>();
        if (identificationITF == null)
        {
            throw new Exception((string)StringLocalizer["AlertUser_FailedToChangeSerialNumber"]);
        }

        if (!identificationITF.WriteSerialNumber(args.NewSerialNumber))
        {
            throw new Exception((string)StringLocalizer["AlertUser_FailedToChangeSerialNumber"]);
        }

        // Notify event BEFORE local variable change (as it is used to find device in available via ProtocolId / SerialNumber)
        this.OnDeviceSerialNumberChanged?.Invoke(this, new DeviceSerialNumberChangedEventArgs()
        {
            ProtocolId = args.ProtocolId,
            OldSerialNumber = args.SerialNumber,
            NewSerialNumber = args.NewSerialNumber
        });

        // Set before EnterAppMode, so the reconnect and its log messages already use the new
        // serial number.
        this.SerialNumber = args.NewSerialNumber;

        EnterAppMode(
              onError: () => { throw new Exception((string)StringLocalizer["AlertUser_DeviceDoesNotReconnectInAppMode"]); }
            , reportProgressBefore: (message) => BackgroundTaskProgress(backgroundTaskType, 70, message, notifyUser: false)
            , reportProgressAfter: (message) => BackgroundTaskProgress(backgroundTaskType, 85, message, notifyUser: false)
        );

        //Give result back
        return new CompletedBackgroundTaskResult()
        {
            BackgroundTaskType = backgroundTaskType
        };
    }

    public CompletedBackgroundTaskResult ExecuteRawModbusCommandBgWorker(BackgroundTaskType backgroundTaskType, ExecuteRawModbusCommandBgWorkerArgs args)
    {
        if (this.Protocol == null)
        {
            throw new Exception("Failed to execute modbus command '" + args.RawCommand + "', protocol is not set");
        }

        // Spaces and dashes are removed first, so '01 03-00' and '010300' reach StringToByteArray
        // as the same string.
        var bytesCommand = Shared.Helpers.BytesHelpers.StringToByteArray(args.RawCommand.Replace(" ", "").Replace("-", ""));

        bool executed = this.Protocol.SendCommand(bytesCommand, out var byteResult);

        if (!executed)
        {
            throw new Exception("Failed to execute modbus command '" + args.RawCommand + "'");
        }

        // BitConverter.ToString gives dash-separated uppercase hex: bytes 0x01 and 0x0A become
        // '01-0A'. That string becomes the success message.
        var formattedResult = BitConverter.ToString(byteResult);

        //Give result back
        return new CompletedBackgroundTaskResult()
        {
            BackgroundTaskType = backgroundTaskType,
            SuccessMessage = formattedResult
        };
    }
    #endregion

    #region Private methods

    /// <summary>
    /// Callback given to the sender by SynchronizeDevice. A null updates value is sent as zero
    /// software and database versions, and a null date skips the validity write. Each half has its
    /// own try, so a failure in one is logged and does not stop the other.
    /// </summary>
    protected virtual void SetDeviceInternalsAfterConnected(UpdatesAvailableDto? updates, DateValidityDto? date)
    {
        Logger.LogInformation("Device update internals");

        try
        {
            BackgroundTaskProgress(BackgroundTaskType.SynchronizeDevice, 90, (string)StringLocalizer["SynchronizeDevice_SetAvailableUpdate"]);
            if (updates != null)
            {
                SynchronizeLatestUpdateAvailable((UpdatesAvailableDto)updates);
            }
            else
            {
                UpdatesAvailableDto updatesAvailableDto = new UpdatesAvailableDto() {
                     lastDbVersion = 0, lastSwVersion = 0
                };
                SynchronizeLatestUpdateAvailable(updatesAvailableDto);
            }
        }
        catch (Exception ex)
        {
            Logger.LogError("Exception raised during device synchronization - Update sync: " + ex.Message);
        }

        try
        {
            if (date != null)
            {
                BackgroundTaskProgress(BackgroundTaskType.SynchronizeDevice, 95, (string)StringLocalizer["SynchronizeDevice_SetValidityDates"]);
                SynchronizeValidityDates((DateValidityDto)date);
            }
        }
        catch (Exception ex)
        {
            Logger.LogError("Exception raised during device synchronization - Validity sync: " + ex.Message);
        }
    }

    /// <summary>
    /// Steps run in this order with progress 0, 20, 40, 60 and 80. The software version comes first
    /// because RetrieveDatabaseVersions derives the hardware prefix from it. Their boolean results
    /// are ignored, so a failed read does not stop the sync.
    /// </summary>
    protected virtual void SynchronizeDevice(object? sender, DoWorkEventArgs e)
    {
        BackgroundTaskType backgroundTaskType = BackgroundTaskType.SynchronizeDevice;
        var sendConnectedAsync = (Func<string, Action<UpdatesAvailableDto?, DateValidityDto?>, Task<(bool success, string error)>>)e.Argument!;

        // Use the log4net ThreadContext to set device context for all logs in this thread
        using (ThreadContext.Stacks["NDC"].Push("device: '" + this.SerialNumber + "'"))
        {
            BackgroundTaskProgress(backgroundTaskType, 0, (string)StringLocalizer["Get device software version"]);
            RetrieveSoftwareVersion();

            BackgroundTaskProgress(backgroundTaskType, 20, (string)StringLocalizer["Get device database version"]);
            RetrieveDatabaseVersions();

            BackgroundTaskProgress(backgroundTaskType, 40, (string)StringLocalizer["Get device usage statistics"]);
            RetrieveUsageStatistics();

            BackgroundTaskProgress(backgroundTaskType, 60, (string)StringLocalizer["Set device synchronization date"]);
            SetSynchronizationDate();


            BackgroundTaskProgress(backgroundTaskType, 80, (string)StringLocalizer["SynchronizeDevice_SendDataToCloud"]);

            // You must never ever synchronously wait on async code - you got warning below, call through a non-async method to solve it.
            // Since this is old code & needs to be analysed, calling ...wait...() for now...
            var sendConnectedRet = sendConnectedAsync.Invoke(this.SerialNumber!, SetDeviceInternalsAfterConnected);
            sendConnectedRet.Wait();
            var (success, error) = sendConnectedRet.Result;

            if (success == false)
            {
                Logger.LogError(error); // Keep the server error
                error = (string)StringLocalizer["AlertUser_FailedToConnectDeviceToMirelor"]; // But rewrite the error to cover deeper user info
            }

            // Error stays null on success, even if the callback logged failures of its own.
            e.Result = new CompletedBackgroundTaskResult()
            {
                BackgroundTaskType = backgroundTaskType,
                Error = success ? null : error
            };
        }
    }

    /// <summary>
    /// Unlike the graph and update starts, this one has no boot-mode check; a busy worker still
    /// makes it a no-op.
    /// </summary>
    public virtual Task SynchronizeToolAsync(Func<string, Action<UpdatesAvailableDto?, DateValidityDto?>, Task<(bool success, string error)>> sendConnectedAsync)
    {
        if (this.BackgroundWorker?.IsBusy == true)
        {
            return Task.CompletedTask;
        }

        this.BackgroundWorker = new();
        this.BackgroundWorker.WorkerReportsProgress = true;
        this.BackgroundWorker.DoWork += new DoWorkEventHandler(SynchronizeDevice);
        this.BackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted);
        this.BackgroundWorker.ProgressChanged += new ProgressChangedEventHandler(WorkerProgressChanged);


        this.NotifyBackgroundTaskStarted(BackgroundTaskType.SynchronizeDevice, true);

        this.BackgroundWorker.RunWorkerAsync(sendConnectedAsync);
        return Task.CompletedTask; // Not awaiting give result thru backgroundWorker event
    }
    #endregion
}
