/*
 * Device contract that joins identity and held state with connection control, boot and application
 * switching, and asynchronous flows for synchronization and updates. State covers the serial
 * number, protocol id, versions, statistics, Wi-Fi settings and the boot and database flags. The
 * sync and update methods take caller-supplied delegates that do the actual sending or
 * downloading. Background work is reported through the started, progress and completed events.
 * Each BgWorker method matches the executor signature of ExecuteSupportBackgroundTaskAsync, so any
 * of them can be passed in along with its own argument type.
 */
using Zalvimex.Modbus.Shared.Interfaces.AtProtocol;
using Zalvimex.Modbus.Shared.Models.DTOs.ExtendedIdentificationAtInterface;
using Zalvimex.Modbus.Shared.Models.DTOs.IdentificationAtInterface;
using Zalvimex.Modbus.Shared.Models.DTOs.DeviceValidityAtInterface;
using Zalvimex.Modbus.Shared.Models.Enums;
using Zalvimex.Modbus.Shared.Models.Events;
using Zalvimex.Modbus.Shared.Models.Files;
using Zalvimex.Modbus.Shared.Models.Updates;
using Zalvimex.Modbus.Shared.Models.DTOs.UpdateAvailableAtInterface;

namespace Zalvimex.Modbus.Shared.Models
{
    public interface IAtDevice
    {
        public event EventHandler<BackgroundTaskProgressDataEventArgs>? OnBackgroundTaskStarted;

        public event EventHandler<BackgroundTaskProgressDataEventArgs>? OnBackgroundTaskProgress;

        public event EventHandler<BackgroundTaskProgressDataEventArgs>? OnBackgroundTaskCompleted;

        public event EventHandler<DeviceSerialNumberChangedEventArgs>? OnDeviceSerialNumberChanged;

        string SerialNumber { get; }

        string ProtocolId { get; }

        string SoftwareVersion { get; }

        string FirstDatabaseVersion { get; }

        DeviceStatisticsDTO DeviceStatistics { get; }

        /// <summary>
        /// Nullable, so callers must handle the case where no settings value is present.
        /// </summary>
        WifiSettingsDTO? WifiSettings { get; }

        bool IsInBoot { get; }

        bool IsCompatibleDatabase { get; }

        bool GetOtherDatabaseVersion(out string dbVersions);

        void RegisterIdentification(string serialNumber, DeviceInformationDTO deviceInformation);

        Task<bool> ConnectToAsync(IModbusAtProtocol protocol);

        bool ReleaseTool();

        void Disconnect();

        bool IsConnected();

        bool JumpBoot();

        bool JumpApplication();

        bool DatabaseWriteMemoryACK();

        Task CheckReadyDeviceAsync();

        /// <summary>
        /// The delegate takes a string and an optional callback that receives update and validity
        /// data, and it returns a success flag together with an error text.
        /// </summary>
        Task SynchronizeToolAsync(Func<string, Action<UpdatesAvailableDto?, DateValidityDto?>?, Task<(bool success, string error)>> sendConnectedAsync);

        /// <summary>
        /// Jobs and graphs use the same sender shape: a string, an optional callback taking an int
        /// and a string, and a FileSentStatus result.
        /// </summary>
        Task SynchronizeJobsAsync(Func<string, Action<int, string>?, Task<FileSentStatus>> jobsSenderAsync);

        Task SynchronizeGraphsAsync(Func<string, Action<int, string>?, Task<FileSentStatus>> graphsSenderAsync);

        /// <summary>
        /// updatesDownloader receives this device, an optional progress callback and an UpdateFile,
        /// and returns success plus the list of downloaded files. specificUpdateFile is optional
        /// and defaults to null.
        /// </summary>
        Task UpdateDeviceAsync(Func<IAtDevice, Action<int, string, bool>?, UpdateFile, Task<(bool Success, List<UpdateFile> updateFilesDownloaded)>> updatesDownloader, Func<UpdateFile, string, bool, string, Task<bool>> updateHistoryLineSender, UpdateFile? specificUpdateFile = null);

        bool SetWifiSettings(WifiSettingsDTO wifiSettings);

        bool IsBackgroundTaskRunning();

        /// <summary>
        /// TArgs ties executorArguments to the executor's second parameter, so the compiler rejects
        /// a worker paired with the wrong argument type.
        /// </summary>
        Task ExecuteSupportBackgroundTaskAsync<TArgs>(
            BackgroundTaskType backgroundTaskType,
            bool handleDisconnect,
            Func<BackgroundTaskType, TArgs, CompletedBackgroundTaskResult> executor,
            TArgs executorArguments);

        CompletedBackgroundTaskResult ExecuteRawModbusCommandBgWorker(
            BackgroundTaskType backgroundTaskType,
            ExecuteRawModbusCommandBgWorkerArgs args);

        CompletedBackgroundTaskResult ChangeSerialNumberBgWorker(BackgroundTaskType backgroundTaskType, ChangeSerialNumberBgWorkerArgs args);

        CompletedBackgroundTaskResult EnterBootModeSupportBgWorker(BackgroundTaskType backgroundTaskType, BootModeSupportBgWorkerArgs args);

        CompletedBackgroundTaskResult EnterAppModeSupportBgWorker(BackgroundTaskType backgroundTaskType, AppModeSupportBgWorkerArgs args);
    }
}
