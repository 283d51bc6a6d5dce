/*
 * Lists the three themes. Each one carries a localized description resource key, and
 * EnumDescriptionTypeConverter is attached as the Theme type converter.
 */
using System.ComponentModel;
using Zalvimex.Common.Shared.Cultures;
using Zalvimex.Common.Shared.Helpers;

namespace Zalvimex.Common.Shared.Models;

[TypeConverter(typeof(EnumDescriptionTypeConverter))]
public enum Theme
{
    [LocalizedDescription("Theme_mirelor", typeof(Resources))]
    Mirelor,
    [LocalizedDescription("Theme_dark", typeof(Resources))]
    Dark,
    [LocalizedDescription("Theme_light", typeof(Resources))]
    Light
}
