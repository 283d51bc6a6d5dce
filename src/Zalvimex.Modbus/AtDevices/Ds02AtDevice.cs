/*
 * Adapts the base AT device by reporting its database as compatible and adding a fixed 15-second
 * blocking pause after the base database update step.
 */
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Zalvimex.Common.Shared;
using Zalvimex.Common.Shared.Configuration;
using Zalvimex.Modbus.Shared;
using Zalvimex.Modbus.Shared.Models;
using Zalvimex.Modbus.Shared.Interfaces.AtInterfaces;

namespace Zalvimex.Modbus.AtDevices;

public class Ds02AtDevice: BaseAtDevice, IAtDevice
{
    /// <summary>
    /// Returns true unconditionally for this device type.
    /// </summary>
    public override bool IsCompatibleDatabase => true;

    public Ds02AtDevice(ILogger<Ds02AtDevice> logger, IEnumerable<IAtInterface> interfaces,
        IStringLocalizer<Resources> stringLocalizer,
        IOptionsMonitor<UserSettings> zalvimexSettings, IOptionsMonitor<ToolsSettings> toolSettings)
        : base(logger, interfaces, stringLocalizer, zalvimexSettings, toolSettings)
    {
    }

    protected override void SpecificDatabaseUpdatePart()
    {
        // The base step runs first, so the pause always comes after whatever it does.
        base.SpecificDatabaseUpdatePart();
        Logger.LogInformation("Waiting 15s for DB install on device");
        // Blocks the calling thread for the full 15 seconds, with no way to cancel the wait.
        Thread.Sleep(TimeSpan.FromSeconds(15));
        Logger.LogInformation("Let's continue!");
    }
}
