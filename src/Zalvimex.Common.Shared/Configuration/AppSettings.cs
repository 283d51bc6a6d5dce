namespace Zalvimex.Common.Shared.Configuration;

/// <summary>
/// Holds the environment name; required, so it must be set on creation.
/// </summary>
public class AppSettings
{
    public required string Environment { get; set; }
}

/// <summary>
/// The user configuration file's shape: the settings under the section the program binds them from.
/// </summary>
public class AppSettings<T>(T zalvimexSettings)
{
    public T ZalvimexSettings { get; set; } = zalvimexSettings;
}
