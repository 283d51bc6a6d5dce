/*
 * Base for AT-protocol devices. It holds the identity, versions, protocol connection and injected
 * interface instances, and supplies the shared plumbing the partial files use. Interfaces are
 * obtained through GetCompatibleInterfaceOrDefault, which asks the standard interface whether each
 * one is compatible. Mode switches jump, disconnect, then wait in WaitForReconnect until a
 * protocol is connected again and the ready check passes. One BackgroundWorker is tracked per
 * device: task starts check IsBusy, progress flows through BackgroundTaskProgress and
 * WorkerProgressChanged, and RunWorkerCompleted disposes the worker and raises
 * OnBackgroundTaskCompleted.
 */
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Timers;
using log4net;
using log4net.Util;
using Zalvimex.Common.Shared.Configuration;
using Zalvimex.Modbus.Constants;
using Zalvimex.Modbus.Helpers;
using Zalvimex.Modbus.Shared.Interfaces.AtProtocol;
using Zalvimex.Modbus.Shared.Interfaces.AtInterfaces;
using Zalvimex.Modbus.Shared.Models;
using Zalvimex.Modbus.Shared.Models.DTOs.DateAtInterface;
using Zalvimex.Modbus.Shared.Models.DTOs.DeviceValidityAtInterface;
using Zalvimex.Modbus.Shared.Models.DTOs.ExtendedIdentificationAtInterface;
using Zalvimex.Modbus.Shared.Models.DTOs.FileSystemAtInterface;
using Zalvimex.Modbus.Shared.Models.DTOs.GraphAtInterface;
using Zalvimex.Modbus.Shared.Models.DTOs.IdentificationAtInterface;
using Zalvimex.Modbus.Shared.Models.DTOs.JobFileManagementAtInterface;
using Zalvimex.Modbus.Shared.Models.DTOs.UpdateAtInterface;
using Zalvimex.Modbus.Shared.Models.DTOs.UpdateAvailableAtInterface;
using Zalvimex.Modbus.Shared.Models.Enums;
using Zalvimex.Modbus.Shared.Models.Enums.JobFileManagement;
using Zalvimex.Modbus.Shared.Models.Enums.ZalvimexModeAtInterface;
using Zalvimex.Modbus.Shared.Models.Events;
using Zalvimex.Modbus.Shared.Models.Files;
using Zalvimex.Modbus.Shared.Models.Updates;
using Timer = System.Timers.Timer;

namespace Zalvimex.Modbus.AtDevices;

/// <inheritdoc cref="IAtDevice" />
public abstract partial class BaseAtDevice: IAtDevice
{
    #region Public properties

    public abstract bool IsCompatibleDatabase { get; }
    private string? _serialNumber = null;
    public string? SerialNumber { get => _serialNumber; protected set => _serialNumber = value; } // Dynamic on some device (can change over time)
    /// <summary>
    /// Empty string, not null, when no protocol is attached.
    /// </summary>
    public string? ProtocolId => Protocol?.GetSocketDeviceID() ?? string.Empty; // Dynamic on some device (can change over time)

    private string? _softwareVersion = null;
    public string? SoftwareVersion => _softwareVersion; // Dynamic on some device (can change over time)
    /// <summary>
    /// First entry of DbsVersions, or empty when none has been read. UpdateDevice matches database
    /// updates against it.
    /// </summary>
    public string? FirstDatabaseVersion => DbsVersions.FirstOrDefault()?.Version ?? string.Empty;
    
    /// <summary>
    /// Joins every version after the first with ', ', so ['A','B','C'] gives 'B, C'. With one entry
    /// or none it returns false and an empty string.
    /// </summary>
    public bool GetOtherDatabaseVersion(out string dbVersions)
    {
        dbVersions = string.Empty;
        List<string> versionsToJoin = DbsVersions.Select(dbVersion => dbVersion.Version).Skip(1).ToList();

        if (versionsToJoin.Count < 1)
        {
            return false;
        }

        dbVersions = string.Join(", ", versionsToJoin);
        return true;
    } // Dynamic on some device (can change over time - ufV2/gsm only)

    /// <summary>
    /// Filled through an out argument by RetrieveUsageStatistics.
    /// </summary>
    private DeviceStatisticsDTO _deviceStatistics;
    public DeviceStatisticsDTO DeviceStatistics => _deviceStatistics; // Dynamic on some device (can change over time - ufV2/gsm only)
    /// <summary>
    /// Always null in this base class.
    /// </summary>
    public WifiSettingsDTO? WifiSettings => null; // Dynamic on some device (can change over time - ufV2 only)

    /// <summary>
    /// Set by JumpBoot and cleared by JumpApplication, each only when the device accepts the jump.
    /// Task starts and EnterBootMode read it.
    /// </summary>
    public bool IsInBoot { get; protected set; }
    
    #endregion

    #region Protected properties 
    
    protected DeviceInformationDTO DeviceInformation;

    /// <summary>
    /// Database entries filled by RetrieveDatabaseVersions; entries that start with the hardware
    /// prefix go to LargeSoftVersion instead.
    /// </summary>
    protected List<AtDbData> DbsVersions = new();
    protected string? LargeSoftVersion = null; /* The last one extracted from DbsVersions comparing to hard version - should not be a database! */

    /// <summary>
    /// Replaced by a new instance at each task start. RunWorkerCompleted disposes it without
    /// clearing the field, and IsBusy is then false, so the next start is allowed.
    /// </summary>
    protected BackgroundWorker? BackgroundWorker; // backgroundWork run on every device
    /// <summary>
    /// Chunk size in bytes for the reads in ExtractSelectedFile.
    /// </summary>
    private const ushort PART_SIZE = 200;
    #endregion
    
    #region Event handlers
    public event EventHandler<BackgroundTaskProgressDataEventArgs>? OnBackgroundTaskStarted;
    public event EventHandler<BackgroundTaskProgressDataEventArgs>? OnBackgroundTaskProgress;
    public event EventHandler<BackgroundTaskProgressDataEventArgs>? OnBackgroundTaskCompleted;
    public event EventHandler<DeviceSerialNumberChangedEventArgs>? OnDeviceSerialNumberChanged;

    #endregion

    #region Protected Class naive context properties 
    protected readonly ILogger Logger;
    protected readonly IStringLocalizer<Common.Shared.Resources> StringLocalizer;
    protected readonly IEnumerable<IAtInterface> Interfaces;
    protected readonly IOptionsMonitor<UserSettings> UserSettings;
    protected readonly IOptionsMonitor<ToolsSettings> ToolSettings;
    /// <summary>
    /// When true, SynchronizeGraphs deletes synced graphs even if the user setting does not ask for
    /// it.
    /// </summary>
    protected bool ForceJobsCleanup = false;

    /// <summary>
    /// Optional parameters given to the constructor to create a AtDevice.
    /// <param name="logger">The AtDevice logger</param>
    /// </summary>
    protected BaseAtDevice(ILogger logger, IEnumerable<IAtInterface> interfaces, IStringLocalizer<Common.Shared.Resources> stringLocalizer, IOptionsMonitor<UserSettings> zalvimexSettings, IOptionsMonitor<ToolsSettings> toolSettings)
    {
        Logger = logger;
        Interfaces = interfaces;
        StringLocalizer = stringLocalizer;
        UserSettings = zalvimexSettings;
        ToolSettings = toolSettings;
    }

    protected IModbusAtProtocol? Protocol;
    #endregion


    #region Protected Methods
    /// <summary>
    /// Returns the first injected instance of the requested type, with no compatibility check.
    /// </summary>
    protected virtual TAtInterface? GetMatchingInterfaceType<TAtInterface>() where TAtInterface : class, IAtInterface
    {
        return Interfaces.OfType<TAtInterface>().FirstOrDefault();
    }
    
    /// <summary>
    /// Returns null when the standard interface or the requested one is missing, or when the
    /// standard interface rejects the requested one's compatibility code. For IStandardAtInterface
    /// itself, the standard interface checks its own code.
    /// </summary>
    protected virtual TAtInterface? GetCompatibleInterfaceOrDefault<TAtInterface>() where TAtInterface : class, IAtInterface
    {
        var standardItf = GetMatchingInterfaceType<IStandardAtInterface>();
        if (standardItf == null)
        {
            Logger.LogCritical($"Cannot retrieve standard interface to test '{typeof(TAtInterface)}' compatibility with device '{SerialNumber}'");
            return default;
        }

        // WARNING: this is to ensure the same interface instance is return after compatibility check (if return a static method result its a different instance!!)
        var checkedInterface = GetMatchingInterfaceType<TAtInterface>(); // If its null device does not support the interface itself but for the generic interface default functionality can be given
        if (checkedInterface == null)    
        {
            Logger.LogCritical($"Cannot retrieve interface '{typeof(TAtInterface)}' to test its compatibility with device '{SerialNumber}'");
            return default;
        }

        // Check compatibility for function usage
        var isCompatible = standardItf.IsCompatible(checkedInterface.GetCompatibilityCode());
        if(!isCompatible)
        {
            Logger.LogWarning($"Interface type '{typeof(TAtInterface)}' is not compatible with device '{SerialNumber}'");
            return default;
        }
        Logger.LogDebug($"Interface '{typeof(TAtInterface)}' is compatible with device '{SerialNumber}'");

        return checkedInterface;
    }
    #endregion

    #region Public Methods

    public virtual void RegisterIdentification(string serialNumber, DeviceInformationDTO deviceInformation)
    {
        SerialNumber = serialNumber;
        DeviceInformation = deviceInformation;
    }


    /// <summary>
    /// Any existing protocol is disconnected and disposed first. Every interface then gets the same
    /// reference. The method always returns true.
    /// </summary>
    public virtual async Task<bool> ConnectToAsync(IModbusAtProtocol protocol)
    {
        if (Protocol != null)
        {
            Logger.LogWarning($"Device '{SerialNumber}' already have registered protocol, cannot connect protocol '{protocol.GetSocketDeviceID()}'");
            Disconnect();
        }

        Protocol = protocol;

        // Set protocol to all interface to centralize the reference
        foreach (var itf in Interfaces)
        {
            itf.SetProtocol(Protocol);
        }

        return true; // Assumes the protocol is connected because he has send the connect order in the service layer
    }

    /// <summary>
    /// Puts the tool back in standby. A device without a compatible mode interface counts as
    /// released.
    /// </summary>
    public virtual bool ReleaseTool()
    {
        var zalvimexModeItf = GetCompatibleInterfaceOrDefault<IZalvimexModeAtInterface>();
        if (zalvimexModeItf == null)
        {
            return true; // Assume tool is not supported
        }

        bool modeSet = zalvimexModeItf.SetToolMode(ToolModes.Standby);

        if (!modeSet)
        {
            Logger.LogError("Failed to put device '" + SerialNumber + "' in NORMAL mode");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Interfaces lose the reference before the protocol is disconnected and disposed. With no
    /// protocol attached, only the interfaces are cleared.
    /// </summary>
    public virtual void Disconnect()
    {
        // Unset protocol to all interface to centralize the reference
        foreach (var itf in Interfaces)
        {
            itf.SetProtocol(null);
        }

        if (Protocol != null)
        {
            Protocol.DisconnectProtocol();
            Protocol.Dispose();
            Protocol = null;
        }
    }

    public virtual bool IsConnected()
    {
        return Protocol != null && Protocol.IsConnected();
    }

    public virtual bool JumpBoot()
    {
        Logger.LogInformation("Entering device in boot mode");

        var standardItf = GetCompatibleInterfaceOrDefault<IStandardAtInterface>();
        if (standardItf == null)
        {
            Logger.LogError("Failed to put device in boot mode");
            return false;
        }

        bool jmpBoot = standardItf.JumpBoot();

        if (!jmpBoot)
        {
            Logger.LogError("Failed to put device in boot mode");
            return false;
        }

        // Reached only after a successful jump; a failed jump leaves IsInBoot unchanged.
        IsInBoot = true;

        Logger.LogInformation("Device successfully entered in boot mode");
        return true;
    }

    public virtual bool JumpApplication()
    {
        Logger.LogInformation("Entering device in application mode");

        var standardItf = GetCompatibleInterfaceOrDefault<IStandardAtInterface>();
        if (standardItf == null)
        {
            Logger.LogError("Failed to put device in application mode");
            return false;
        }

        var jmpApp = standardItf.JumpApplication();

        if (!jmpApp)
        {
            Logger.LogError("Failed to put device in application mode");
            return false;
        }

        // Cleared only after a successful jump, so EnterBootMode jumps again next time.
        IsInBoot = false;

        Logger.LogInformation("Device successfully entered in application mode");
        return true;
    }

    public virtual bool DatabaseWriteMemoryACK()
    {
        Logger.LogInformation("Beep device");

        var standardItf = GetCompatibleInterfaceOrDefault<IStandardAtInterface>();
        if (standardItf == null)
        {
            Logger.LogError("Failed to beep device");
            return false;
        }

        bool ackWriteMemoryDbs = standardItf.DatabaseWriteMemoryACK();

        if (!ackWriteMemoryDbs)
        {
            Logger.LogError("Failed to beep device");
            return false;
        }

        Logger.LogInformation("Device successfully beeped");
        return true;
    }
    
    /// <summary>
    /// Returns an empty string when the version cannot be read.
    /// </summary>
    protected virtual string GetSoftVersion()
    {
        // Try to retrieve software version (with or without database model)
        //
        if (GetSoftVersion(out string? versionWithoutCheck))
        {
            return versionWithoutCheck;
        }
        return string.Empty;
    }

    /// <summary>
    /// Uses the cached SoftwareVersion when set. Otherwise it decodes the identification
    /// soft-version bytes as UTF-8 without trailing NULs, and when that is empty takes 10 bytes
    /// after the first 6 of the description. Only ArgumentNullException gives false.
    /// </summary>
    protected virtual bool GetSoftVersion(out string? softVersion)
    {
        // Default implementation, will be overridden by specialized devices (BT2 / UF2 / ...)
        // Get version data raw
        //
        softVersion = "";

        if (!String.IsNullOrEmpty(SoftwareVersion))
        {
            softVersion = SoftwareVersion;
            return true;
        }
        // Try to retrieve from last identification...

        try
        {
            var version = Encoding.UTF8.GetString(DeviceInformation!.fSoftVersion).TrimEnd('\0');
            if (string.IsNullOrEmpty(version))
            {
                /* Try to get soft version from the device description */
                softVersion =  Encoding.UTF8.GetString(DeviceInformation.fDescription.fDescription.Skip(6).Take(10).ToArray()).TrimEnd('\0');
            }
            else
            {
                softVersion = Encoding.UTF8.GetString(DeviceInformation.fSoftVersion).TrimEnd('\0');
            }
        }
        catch (ArgumentNullException ex)
        {
            Logger.LogError($"Failed to get device version: {ex}");
            return false;
        }
        
        return true;
    }

    /// <summary>
    /// Keeps the part before the first '-', and drops one more character when code is false.
    /// 'AB12-3.4' gives 'AB1', or 'AB12' with code true. No dash, or a dash at index 0, returns the
    /// whole string. softVersion must not be null, because IndexOf is called on it directly.
    /// </summary>
    protected virtual string GetHardVersion(string? softVersion, bool code = false)
    {
        // Retrieve hard version
        //
        var hardVersion = softVersion!;
        int hardVersionIndexSep = hardVersion.IndexOf('-');
        if (hardVersionIndexSep > 0)
        {
            if (!code)
            {
                hardVersionIndexSep -= 1;
            }

            hardVersion = hardVersion.Substring(0, hardVersionIndexSep);
        }

        return hardVersion;
    }

    protected virtual bool SynchronizeLatestUpdateAvailable(UpdatesAvailableDto updates)
    {
        /*
         * Device remove version to check if an update is available 
         * it uses a uint to remove this info even if it uses string to communicate its version Majeur.Mineur.Patch
         * if munber is upper than 255 there is a conversion error
         * ADR: do not try changing this implementation (uint) because you don't know how the old BT2 SW interprets these data
         */
        
        var updateAvailableItf = GetCompatibleInterfaceOrDefault<IUpdateAvailableAtInterface>();
        if (updateAvailableItf == null)
        {
            Logger.LogError("Failed to set device updates available");
            return false;
        }

        bool synced = updateAvailableItf.SetNewUpdatesAsAvailable(updates);
        if (!synced)
        {
            Logger.LogError("Failed to set device updates available");
            return false;
        }

        Logger.LogInformation("Device updates available updated");
        return true;
    }

    protected virtual bool SynchronizeValidityDates(DateValidityDto dates)
    {
        var deviceValidityItf = GetCompatibleInterfaceOrDefault<IDeviceValidityAtInterface>();
        if (deviceValidityItf == null)
        {
            Logger.LogError("Failed to set device validity date");
            return false;
        }

        bool synced = deviceValidityItf.SetValidityDate(dates);
        if (!synced)
        {
            Logger.LogError("Failed to set device validity date");
            return false;
        }

        Logger.LogInformation("Device validity dates updated");
        return true;
    }

    protected virtual bool SetSynchronizationDate()
    {
        Logger.LogDebug("Setting device synchronization date");
        var iDateAtInterface = GetCompatibleInterfaceOrDefault<IDateAtInterface>();
        if (iDateAtInterface == null)
        {
            Logger.LogError("Failed to set device synchronization date");
            return false;
        }

        // Local time, written to the device field by field as the synchronization date.
        var now = DateTime.Now;
        var date = new DateDTO
        {
            fCode = Convert.ToUInt16(ENUM_ITF_DATE.ITF_SYNCHRO_DATE),
            fYear = Convert.ToUInt16(now.Year),
            fMonth = Convert.ToByte(now.Month),
            fDay = Convert.ToByte(now.Day),
            fHour = Convert.ToByte(now.Hour),
            fMinute = Convert.ToByte(now.Minute),
            fSecond = Convert.ToByte(now.Second)
        };
        bool syncDate = iDateAtInterface.WriteDate(date);

        if (!syncDate)
        {
            Logger.LogError("Failed to set synchronization date");
            return false;
        }

        Logger.LogInformation("Synchronization date updated");
        return true;
    }

    protected virtual bool RetrieveUsageStatistics()
    {
        Logger.LogDebug("Retrieve usages statistics");

        var identificationItf = GetCompatibleInterfaceOrDefault<IIdentificationAtInterface>();
        if (identificationItf == null)
        {
            Logger.LogError("Failed to retrieve usages statistics");
            return false;
        }

        bool getStatsSuccess = identificationItf.GetUptimeAndInChargeDuration(out _deviceStatistics);

        if (!getStatsSuccess)
        {
            Logger.LogError("Failed to retrieve usages statistics");
            return false;
        }

        Logger.LogInformation("Statistics retrieved");
        return true;
    }
    
    protected virtual bool RetrieveDatabaseVersions()
    {
        // Cleared first, so any failure leaves no database versions.
        DbsVersions.Clear();
        
        Logger.LogDebug("Retrieve database version");
    
        var databaseItf = GetCompatibleInterfaceOrDefault<IDatabaseAtInterface>();
        if (databaseItf == null)
        {
            Logger.LogError("Failed to retrieve database version");
            return false;
        }
        
        int parametersListSize = 512;
        // List of all parameters in the device
        byte[] parametersList = Enumerable.Repeat((byte)0, parametersListSize).ToArray();

        // Get list of all parameters in the device (length is an input and an output) - length will change after the call
        bool getParamsSuccess = databaseItf.ReadAllVersions(out parametersList, parametersListSize);

        // If get parameters list wasn't successful
        if (!getParamsSuccess)
        {
            Logger.LogError("Failed to retrieve database version");
            return false;
        }

        string? versionWithoutCheck;
        // The hardware prefix comes from the software version. If that version is empty, every
        // entry starts with '' and goes to LargeSoftVersion, leaving DbsVersions empty.
        GetSoftVersion(out versionWithoutCheck);
        string hardVersion = GetHardVersion(versionWithoutCheck);

        // The buffer is split on NUL with empty parts dropped, and only entries of 1 to 19
        // characters are kept. With prefix 'AB1', entries 'AB12-3.4' and 'DB7' give
        // LargeSoftVersion 'AB12-3.4' and DbsVersions ['DB7']; when several entries match, the
        // last one wins.
        string[] dbsVersions = Encoding.Default.GetString(parametersList).Split(new Char[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
        foreach (var version in dbsVersions)
        {
            if (version.Length > 0 && version.Length < 20)
            {
                if (version.StartsWith(hardVersion)) /* Not a soft version extract database one only! */
                {
                    LargeSoftVersion = version;
                }
                else
                {
                    DbsVersions.Add(new AtDbData { Version = version, CanBeUpdated = true });
                }
            }
        }
        
        Logger.LogInformation("Device database versions successfully retrieved: " + String.Join(",", DbsVersions.Select(t => t.Version)));
        return true;
    }

    protected virtual bool RetrieveSoftwareVersion()
    {
        Logger.LogDebug("Retrieve software version for '" + SerialNumber + "'");

        var itf = GetCompatibleInterfaceOrDefault<IVersionAtInterface>();
        if (itf == null)
        {
            Logger.LogError("Failed to retrieve software version for '" + SerialNumber + "'");
            return false;
        }

        bool versionSoftRetrieved = itf.GetSoftwareVersion(out _softwareVersion);
        // When the interface read fails, identification data is used as the fallback.
        if (!versionSoftRetrieved && !GetSoftVersion(out _softwareVersion))
        {
            Logger.LogError("Failed to retrieve software version for '" + SerialNumber + "'");
            return false;
        }

        Logger.LogInformation("Software version retrieved for device '" + SerialNumber + "': " + SoftwareVersion);
        return true;

    }

    /// <summary>
    /// Already being in boot mode skips the jump and disconnect, but the method still waits for a
    /// ready connection. The jump result is not checked; only the wait decides. On timeout (45000
    /// ms by default) the tool is released, the protocol dropped and onError called; every caller
    /// here passes an action that throws.
    /// </summary>
    protected virtual void EnterBootMode(Action onError, Action<string>? reportProgressBefore = default, Action<string>? reportProgressAfter = default, int timeout = 45000)
    {
        reportProgressBefore?.Invoke((string)StringLocalizer["Device_EnteringBootMode"]);

        if (!IsInBoot) // Circuit optimisation
        {
            JumpBoot();
            Disconnect();
        }

        reportProgressAfter?.Invoke((string)StringLocalizer["Device_WaitingDeviceToReconnect"]);

        var isReady = WaitForReconnect(timeout);

        if (!isReady)
        {
            ReleaseTool();
            Disconnect();
            Logger.LogError("Device does not reconnect after entering boot mode");
            onError.Invoke();
        }
    }

    /// <summary>
    /// Always jumps and disconnects, then waits up to 90000 ms by default; the failure handling is
    /// the same as for boot mode.
    /// </summary>
    protected virtual void EnterAppMode(Action onError, Action<string>? reportProgressBefore = default, Action<string>? reportProgressAfter = default, int timeout = 90000)
    {
        reportProgressBefore?.Invoke((string)StringLocalizer["Device_EnteringApplicationMode"]);
        JumpApplication();
        Disconnect();
        reportProgressAfter?.Invoke((string)StringLocalizer["Device_WaitingDeviceToReconnect"]);

        var isReady = WaitForReconnect(timeout);

        if (!isReady)
        {
            ReleaseTool();
            Disconnect();
            Logger.LogError("Device does not reconnect after entering app mode");
            onError.Invoke();
        }
    }

    /// <summary>
    /// Polls every 300 ms until the timer fires or the ready check succeeds, so 45000 ms gives
    /// about 150 polls. Protocol stays null after Disconnect until a new one is attached, for
    /// example by ConnectToAsync. Once connected, a single CheckReadyDevice run starts on its own
    /// worker and sets ready from its completion. An error result therefore leaves the loop waiting
    /// until the timeout.
    /// </summary>
    protected virtual bool WaitForReconnect(int timeout)
    {
        var stopWatching = false;
        var ready = false;

        // The timer only flips stopWatching when it fires; it is disposed when the wait ends.
        using var watcherTimer = new Timer(timeout);
        watcherTimer.Elapsed += (object s, ElapsedEventArgs e) =>
        {
            stopWatching = true;
        };
        watcherTimer.Start();

        var readyCheckLaunched = false;
        while (stopWatching == false && ready == false)
        {
            // Wait a moment before retry...
            Thread.Sleep(300);

            // Check device internal state
            //
            if (Protocol != null && Protocol.IsConnected() && readyCheckLaunched == false)
            {
                // Check if ready / synchronized
                //
                this.UpdateWaitForReady((object? o, RunWorkerCompletedEventArgs e) =>
                    {
                        // Read worker result
                        //
                        var readyWorkerResult = e.Result as CompletedBackgroundTaskResult;
                        if (readyWorkerResult != null)
                        {
                            if (string.IsNullOrEmpty(readyWorkerResult.Error))
                            {
                                ready = true;
                            }
                        }
                    }
                );
                readyCheckLaunched = true;
            }
        }

        return ready;
    }

    public virtual bool SetWifiSettings(WifiSettingsDTO wifiSettings)
    {
        return true;
    }

    #region Background workers part

    /// <summary>
    /// Raised before RunWorkerAsync with progress 0; handleDisconnect is passed through to
    /// listeners.
    /// </summary>
    protected virtual void NotifyBackgroundTaskStarted(BackgroundTaskType backgroundTaskType, bool handleDisconnect = true)
    {
        var eventArgs = new BackgroundTaskProgressDataEventArgs()
        {
            BackgroundTaskType = backgroundTaskType,
            ProtocolId = this.ProtocolId,
            SerialNumber = this.SerialNumber,
            HandleDisconnect = handleDisconnect,
            ProgressPercent = 0
        };
        this.OnBackgroundTaskStarted?.Invoke(this, eventArgs);
    }
    
    /// <summary>
    /// Needs BackgroundWorker to be set and started with WorkerReportsProgress true, as every task
    /// start does. The payload travels through ReportProgress to WorkerProgressChanged.
    /// </summary>
    protected virtual void BackgroundTaskProgress(BackgroundTaskType backgroundTaskType, int progressPercent, string additionalInformation = "", bool notifyUser = false)
    {
        BackgroundWorker!.ReportProgress(progressPercent, new BackgroundTaskReportProgress
        {
            BackgroundTaskType = backgroundTaskType,
            ProgressPercent = progressPercent,
            AdditionalInformation = additionalInformation,
            NotifyUser = notifyUser
        });
    }

    protected virtual void NotifyBackgroundTaskProgress(BackgroundTaskReportProgress backgroundProgress)
    {
        // Handle new event API
        //
        var eventArgs = new BackgroundTaskProgressDataEventArgs()
        {
            BackgroundTaskType = backgroundProgress.BackgroundTaskType,
            ProtocolId = this.ProtocolId,
            SerialNumber = this.SerialNumber,
            ProgressPercent = backgroundProgress.ProgressPercent,
            ProgressAdditionalInformation = backgroundProgress.AdditionalInformation,
            NotifyUser = backgroundProgress.NotifyUser
        };
        this.OnBackgroundTaskProgress?.Invoke(this, eventArgs);
    }

    protected virtual void NotifyBackgroundTaskCompleted(CompletedBackgroundTaskResult backgroundTaskResult)
    {
        // Handle new event API
        //
        var eventArgs = new BackgroundTaskProgressDataEventArgs()
        {
            BackgroundTaskType = backgroundTaskResult.BackgroundTaskType,
            ProtocolId = this.ProtocolId,
            SerialNumber = this.SerialNumber,
            Error = backgroundTaskResult.Error,
            SuccessMessage = backgroundTaskResult.SuccessMessage
        };
        this.OnBackgroundTaskCompleted?.Invoke(this, eventArgs);
    }

    protected virtual void WorkerProgressChanged(object? sender, ProgressChangedEventArgs e)
    {
        // User state is the special BackgroundTaskReportProgress returned by background operation
        //
        this.NotifyBackgroundTaskProgress((BackgroundTaskReportProgress)e.UserState!);
    }

    /// <summary>
    /// Expects e.Result to be a CompletedBackgroundTaskResult, which each DoWork handler here
    /// assigns on its normal and caught-exception paths.
    /// </summary>
    protected virtual void RunWorkerCompleted(object? sender, RunWorkerCompletedEventArgs e)
    {
        this.BackgroundWorker!.Dispose();

        this.NotifyBackgroundTaskCompleted((CompletedBackgroundTaskResult)e.Result!);
    }

    public bool IsBackgroundTaskRunning()
    {
        return this.BackgroundWorker?.IsBusy == true;
    }

    #endregion Background workers
    #endregion
}
