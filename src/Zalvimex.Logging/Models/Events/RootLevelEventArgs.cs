using Zalvimex.Logging.Helpers;

namespace Zalvimex.Logging.Models.Events;

/// <summary>
/// Carries the level that ChangeRootLevel has just applied to the root logger.
/// </summary>
public class RootLevelEventArgs : EventArgs
{
    public LogHelpers.LogLevels LogLevel { get; set; }
}
