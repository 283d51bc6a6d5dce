using Zalvimex.Common.Shared.Models;

namespace Zalvimex.Common.Shared.Configuration;

/// <summary>
/// Defaults to the "en-US" language and the Mirelor theme.
/// </summary>
public class GeneralSettings
{
    public string Lang { get; set; } = "en-US";

    public Theme Theme { get; set; } = Theme.Mirelor;
}
