/*
 * Device type that keeps every BaseAtDevice behaviour and only declares its database compatible;
 * the constructor forwards each injected logger, interface list, localizer and settings monitor
 * unchanged to the base class.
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
    public class Ds01AtDevice : BaseAtDevice, IAtDevice
    {
        /// <summary>
        /// True here, as for Bc1012AtDevice; the other device types in this folder return false.
        /// </summary>
        public override bool IsCompatibleDatabase => true;

        public Ds01AtDevice(
            ILogger<Ds01AtDevice> logger,
            IEnumerable<IAtInterface> interfaces,
            IStringLocalizer<Resources> stringLocalizer,
            IOptionsMonitor<UserSettings> zalvimexSettings,
            IOptionsMonitor<ToolsSettings> toolSettings) : base(logger, interfaces, stringLocalizer, zalvimexSettings, toolSettings)
        {
        }
    }
}
