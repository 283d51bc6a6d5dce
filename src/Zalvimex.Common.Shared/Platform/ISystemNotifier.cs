/*
 * Contract for showing a titled system notification message of a given kind.
 */
namespace Zalvimex.Common.Shared.Platform;

public interface ISystemNotifier
{
    void Show(SystemNotificationKind kind, string title, string message);
}
