/*
 * Device type that keeps all BaseAtDevice behaviour unchanged, declares its database not
 * compatible, and passes each injected logger, interface list, localizer and settings monitor
 * directly to the base constructor.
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
    public class DefaultAtDevice : BaseAtDevice, IAtDevice
    {
        /// <summary>
        /// False here, as for the Bc512, Dctr and Dmob devices; only Bc1012 and Ds01 return true.
        /// </summary>
        public override bool IsCompatibleDatabase => false;

        public DefaultAtDevice(
            ILogger<DefaultAtDevice> logger,
            IEnumerable<IAtInterface> interfaces,
            IStringLocalizer<Resources> stringLocalizer,
            IOptionsMonitor<UserSettings> zalvimexSettings,
            IOptionsMonitor<ToolsSettings> toolSettings) : base(logger, interfaces, stringLocalizer, zalvimexSettings, toolSettings)
        {
        }
    }
}
