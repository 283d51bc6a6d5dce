namespace Zalvimex.Common.Shared.Platform;

/// <summary>
/// The kind of system notification that the application wants to show.
/// </summary>
public enum SystemNotificationKind
{
    /// <summary>
    /// Kinds of notification, from plain message up to error.
    /// </summary>
    Message,
    Information,
    Warning,
    Error
}
