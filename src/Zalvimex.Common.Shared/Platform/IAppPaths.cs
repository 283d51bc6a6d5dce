namespace Zalvimex.Common.Shared.Platform;

/// <summary>
/// Provides application-specific file system paths.
/// </summary>
public interface IAppPaths
{
    /// <summary>
    /// Directory where application data files are stored.
    /// </summary>
    string DataDirectory { get; }

    /// <summary>
    /// Directory where configuration files are stored.
    /// </summary>
    string ConfigDirectory { get; }

    /// <summary>
    /// Directory where log files are stored.
    /// </summary>
    string LogsDirectory { get; }
}
