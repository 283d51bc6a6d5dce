/*
 * Logging page state: debug mode read from the logging helpers, a logs-sent flag, and a load
 * indicator.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Zalvimex.Logging.Helpers;

namespace Zalvimex.Models.Settings;

public partial class LoggingSettings : ObservableObject
{
    [ObservableProperty]
    public bool isDebugMode;
    
    [ObservableProperty]
    public bool logsSent;

    /// <summary>
    /// Starts as Done, because the LoadState constructor sets Done.
    /// </summary>
    [ObservableProperty]
    public LoadState loadState = new();

    public LoggingSettings()
    {
        IsDebugMode = LogHelpers.IsRootDebug();
    }
}
