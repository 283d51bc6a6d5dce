namespace Zalvimex.Common.Shared.Platform;

/// <summary>
/// The <see cref="IAppPaths"/> container for the current platform.
/// </summary>
public class DefaultAppPaths : IAppPaths {

    public const string AppFolderName = "Zalvimex";

    public DefaultAppPaths(string dataDirectory, string configDirectory, string? logsDirectory = null) {
        DataDirectory = dataDirectory;
        ConfigDirectory = configDirectory;
        // Without an explicit logs folder, logs go under the data folder, e.g. "<data>/Logs".
        LogsDirectory = logsDirectory ?? Path.Combine(dataDirectory, "Logs");

        // All three folders are created up front, so later writes can assume they exist; an
        // unwritable location throws here.
        Directory.CreateDirectory(DataDirectory);
        Directory.CreateDirectory(ConfigDirectory);
        Directory.CreateDirectory(LogsDirectory);
    }

    public string DataDirectory { get; }
    public string ConfigDirectory { get; }
    public string LogsDirectory { get; }

    /// <summary>
    /// Portable layout for apps that don't have a fixed install en data cycle,
    /// like unit tests.
    /// </summary>
    public static DefaultAppPaths NextToExecutable() {
        // Data and config share the executable's folder, so logs land in a "Logs" subfolder next
        // to it.
        return new DefaultAppPaths(AppContext.BaseDirectory, AppContext.BaseDirectory);
    }

    /// <summary>
    /// Per platform per-user app data location.
    /// </summary>
    public static DefaultAppPaths ForCurrentUser() {
        // The Create option makes the base folder if it is absent before the app folder is
        // appended.
        string localAppData = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
                AppFolderName);

        string configDirectory, logsDirectory;
        // On Linux, config goes to the roaming ApplicationData folder while data and logs stay
        // under LocalApplicationData.
        if (OperatingSystem.IsLinux()) {
            configDirectory = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create),
                    AppFolderName);
            logsDirectory = Path.Combine(localAppData, "Logs");
        } else if (OperatingSystem.IsMacOS()) {
            configDirectory = localAppData;
            // On macOS, logs go to "Library/Logs/Zalvimex" under the MyDocuments folder rather than
            // under app data.
            logsDirectory = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                    "Library", "Logs", AppFolderName);
        } else {
            // Elsewhere, config shares the data folder and logs sit in its "Logs" subfolder.
            configDirectory = localAppData;
            logsDirectory = Path.Combine(localAppData, "Logs");
        }

        return new DefaultAppPaths(localAppData, configDirectory, logsDirectory);
    }
}
