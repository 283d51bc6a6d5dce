/*
 * Device that switches between application and boot mode by sending a jump command and toggling
 * RTS on the protocol, then reads its software version from the identification description when
 * none is cached. The constructor turns on forced jobs cleanup for every instance. Both mode
 * switches report progress through optional callbacks, one before the jump and one after it, while
 * only the application switch waits for the device to reconnect.
 */
using System.Text;

using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Zalvimex.Common.Shared;
using Zalvimex.Common.Shared.Configuration;
using Zalvimex.Modbus.Shared.Interfaces.AtInterfaces;
using Zalvimex.Modbus.Shared.Models;

namespace Zalvimex.Modbus.AtDevices
{
    public class Bc512AtDevice : BaseAtDevice, IAtDevice
    {
        public override bool IsCompatibleDatabase => false;

        public Bc512AtDevice(
            ILogger<Bc512AtDevice> logger,
            IEnumerable<IAtInterface> interfaces,
            IStringLocalizer<Resources> stringLocalizer,
            IOptionsMonitor<UserSettings> zalvimexSettings,
            IOptionsMonitor<ToolsSettings> toolSettings) : base(logger, interfaces, stringLocalizer, zalvimexSettings, toolSettings)
        {
            // ForceJobsCleanup is inherited; this device sets it to true for every instance.
            ForceJobsCleanup = true;
        }

        protected override void EnterAppMode(Action onError, Action<string> reportProgressBefore = default, Action<string> reportProgressAfter = null, int timeout = 90 * 1000)
        {
            reportProgressBefore?.Invoke(StringLocalizer["Device_EnteringApplicationMode"]);
            // The jump is sent before RTS is enabled; EnterBootMode does the reverse and disables
            // RTS after its jump.
            JumpApplication();
            Protocol?.EnableRTS();
            reportProgressAfter?.Invoke(StringLocalizer["Device_WaitingDeviceToReconnect"]);
            // On timeout (90 000 ms by default) the tool is released and the connection closed
            // before the error is logged, so onError runs with the device already disconnected.
            if (!WaitForReconnect(timeout))
            {
                ReleaseTool();
                Disconnect();
                Logger.LogError("Device does not reconnect after entering app mode");
                onError();
            }
        }

        protected override void EnterBootMode(Action onError, Action<string> reportProgressBefore = default, Action<string> reportProgressAfter = null, int timeout = 45 * 1000)
        {
            reportProgressBefore?.Invoke(StringLocalizer["Device_EnteringBootMode"]);
            // When already in boot, no jump is sent and RTS is left as it is, but both progress
            // messages are still reported.
            if (!IsInBoot)
            {
                JumpBoot();
                Protocol?.DisableRTS();
            }
            reportProgressAfter?.Invoke(StringLocalizer["Device_WaitingDeviceToReconnect"]);
            // A fixed 300 ms pause stands in for a reconnect wait; the timeout and onError
            // parameters are not used by this override.
            Thread.Sleep(300);
        }

        protected override bool GetSoftVersion(out string softVersion)
        {
            softVersion = "";

            // A cached SoftwareVersion is returned as is, with no read from the description.
            if (!string.IsNullOrEmpty(SoftwareVersion))
            {
                softVersion = SoftwareVersion;
                return true;
            }

            try
            {
                // Bytes 6 to 15 of the description, 10 in all, are decoded as UTF-8 and trailing
                // NULs are trimmed; a description shorter than 16 bytes yields fewer bytes instead
                // of an error.
                softVersion = Encoding.UTF8.GetString([.. DeviceInformation.fDescription.fDescription.Skip(6).Take(10)]).TrimEnd('\0');
            }
            catch (ArgumentNullException e)
            {
                Logger.LogError($"Failed to get device version: {e}");
                return false;
            }

            return true;
        }
    }
}
