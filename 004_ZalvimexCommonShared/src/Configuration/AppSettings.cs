namespace Zalvimex.Common.Shared.Configuration;

/// <summary>
/// Holds the environment name; required, so it must be set on creation.
/// </summary>
public class AppSettings
{
    public required string Environment { get; set; }
}
