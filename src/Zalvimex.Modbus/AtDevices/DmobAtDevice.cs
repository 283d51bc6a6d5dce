/*
 * Device that starts flagged as in boot, reports no database versions, and replaces job and graph
 * synchronisation with immediate success results saying nothing was saved. It shares this
 * behaviour with DctrAtDevice but has no wifi settings support.
 */
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Zalvimex.Common.Shared;
using Zalvimex.Common.Shared.Configuration;
using Zalvimex.Modbus.Shared.Interfaces.AtInterfaces;
using Zalvimex.Modbus.Shared.Models;

namespace Zalvimex.Modbus.AtDevices
{
    public class DmobAtDevice : BaseAtDevice, IAtDevice
    {

        public override bool IsCompatibleDatabase => false;

        public DmobAtDevice(
            ILogger<DmobAtDevice> logger,
            IEnumerable<IAtInterface> interfaces,
            IStringLocalizer<Resources> stringLocalizer,
            IOptionsMonitor<UserSettings> zalvimexSettings,
            IOptionsMonitor<ToolsSettings> toolSettings) : base(logger, interfaces, stringLocalizer, zalvimexSettings, toolSettings)
        {
            // Marked as in boot from the moment it is constructed.
            IsInBoot = true;
        }

        protected virtual void EnterBootMode(Action onError, Action<string>? reportProgressBefore = default, Action<string>? reportProgressAfter = null) { }
        /// <summary>
        /// False signals that no database versions were retrieved for this device.
        /// </summary>
        protected override bool RetrieveDatabaseVersions() => false;


        protected override void SynchronizeJobs(object? sender, System.ComponentModel.DoWorkEventArgs e)
        {
            Logger.LogInformation("Trolley: No jobs to be saved");
            // The success result includes the serial number, so a caller sees a completed task
            // rather than a failure.
            e.Result = CreateSuccessJobTaskCompletedResult(StringLocalizer["AlertUser_JobRetrievalNoJob", SerialNumber]);
        }

        protected override void SynchronizeGraphs(object? sender, System.ComponentModel.DoWorkEventArgs e)
        {
            Logger.LogInformation("Trolley: No graphs to be saved");
            // Graph synchronisation likewise ends at once with a success message and saves
            // nothing.
            e.Result = CreateSuccessGraphTaskCompletedResult(StringLocalizer["AlertUser_GraphRetrievalNoGraph"]);
        }
    }
}
