/*
 * Device that starts flagged as in boot, skips database version retrieval and turns job and graph
 * synchronisation into immediate success results. It adds wifi settings read and written through
 * the extended identification interface. Device synchronisation runs the base steps and then
 * rereads the wifi settings, and a successful write also triggers a reread, so WifiSettings holds
 * what the device returns.
 */
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Zalvimex.Common.Shared;
using Zalvimex.Common.Shared.Configuration;
using Zalvimex.Modbus.Shared.Interfaces.AtInterfaces;
using Zalvimex.Modbus.Shared.Models;
using Zalvimex.Modbus.Shared.Models.DTOs.ExtendedIdentificationAtInterface;

namespace Zalvimex.Modbus.AtDevices
{
    public class DctrAtDevice : BaseAtDevice, IAtDevice
    {
        /// <summary>
        /// Null until a read succeeds; a failed read keeps the previous value.
        /// </summary>
        private WifiSettingsDTO? _wifiSettingsDTO;

        public WifiSettingsDTO? WifiSettings => _wifiSettingsDTO;

        public override bool IsCompatibleDatabase => false;

        public DctrAtDevice(
            ILogger<DctrAtDevice> logger,
            IEnumerable<IAtInterface> interfaces,
            IStringLocalizer<Resources> stringLocalizer,
            IOptionsMonitor<UserSettings> zalvimexSettings,
            IOptionsMonitor<ToolsSettings> toolSettings) : base(logger, interfaces, stringLocalizer, zalvimexSettings, toolSettings)
        {
            IsInBoot = true;
        }

        protected virtual void EnterBootMode(Action onError, Action<string>? reportProgressBefore = default, Action<string>? reportProgressAfter = null) { }
        /// <summary>
        /// Returning false reports that no database versions were retrieved.
        /// </summary>
        protected override bool RetrieveDatabaseVersions() => false;

        /// <summary>
        /// Reads the wifi settings through the extended identification interface, when available.
        /// </summary>
        protected virtual void ReadWifiSettings()
        {
            // Returns without change when no compatible interface is found, so the cached settings
            // stay as they were.
            if (GetCompatibleInterfaceOrDefault<IExtendedIdentificationAtInterface>() is not IExtendedIdentificationAtInterface extendedIdentificationInterface)
                return;

            if (extendedIdentificationInterface.ReadWifiSettings(out var wifiSettings))
                _wifiSettingsDTO = wifiSettings;
        }

        public override bool SetWifiSettings(WifiSettingsDTO wifiSettings)
        {
            // Without the interface the write is reported as failed and nothing is cached.
            if (GetCompatibleInterfaceOrDefault<IExtendedIdentificationAtInterface>() is not IExtendedIdentificationAtInterface extendedIdentificationInterface)
                return false;

            if (extendedIdentificationInterface.WriteWifiSettings(wifiSettings))
            {
                // Reads back after the write so the cache holds the device's values rather than
                // the caller's object; the result returned depends only on the write, so it is
                // true even when this reread fails.
                ReadWifiSettings();
                return true;
            }

            return false;
        }

        protected override void SynchronizeDevice(object? sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // Base synchronisation runs first, and the wifi settings are read only after it
            // returns.
            base.SynchronizeDevice(sender, e);

            ReadWifiSettings();
        }

        protected override void SynchronizeJobs(object? sender, System.ComponentModel.DoWorkEventArgs e)
        {
            Logger.LogInformation("Trolley: No jobs to be saved");
            // Completes with a success result that carries the serial number in its message,
            // rather than an error, when there are no jobs.
            e.Result = CreateSuccessJobTaskCompletedResult(StringLocalizer["AlertUser_JobRetrievalNoJob", SerialNumber]);
        }

        protected override void SynchronizeGraphs(object? sender, System.ComponentModel.DoWorkEventArgs e)
        {
            Logger.LogInformation("Trolley: No graphs to be saved");
            e.Result = CreateSuccessGraphTaskCompletedResult(StringLocalizer["AlertUser_GraphRetrievalNoGraph"]);
        }
    }
}
