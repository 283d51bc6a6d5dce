using Zalvimex.Common.Shared.Platform;
using Zalvimex.Logging.Helpers;
using Zalvimex.Services;
using System;

namespace Zalvimex.ViewModels.Helpers
{
    /// <summary>
    /// Static holders, so callers reach them without injection. Both properties stay null until
    /// boot assigns them.
    /// </summary>
    public static class NotificationHelpers
    {
        public enum NotificationTypes
        {
            Message,
            Information,
            Warning,
            Error
        }

        /// <summary>
        /// Platform notifier, set once at boot once the native layer is reachable
        /// </summary>
        public static ISystemNotifier? Notifier { get; set; }

        /// <summary>
        /// Main window service used to focus the main window from platform notifications
        /// </summary>
        public static IWindowService? WindowService { get; set; }

        #region Show notifications
        /// <summary>
        /// Show system notification alert
        /// </summary>
        public static void ShowNotification(NotificationTypes notificationType, string title, string message, bool respectQuietTime = true)
        {
            // The user preference is checked first, so nothing is shown or logged when
            // notifications are off. The respectQuietTime flag is not read here.
            if (!LocalPreferences.Current.NotificationsEnabled) return;

            try
            {
                // Message and any unlisted value both map to the plain message kind.
                SystemNotificationKind notificationKind = notificationType switch
                {
                    NotificationTypes.Information => SystemNotificationKind.Information,
                    NotificationTypes.Warning => SystemNotificationKind.Warning,
                    NotificationTypes.Error => SystemNotificationKind.Error,
                    _ => SystemNotificationKind.Message
                };

                // Before the notifier is assigned, calls do nothing silently. Exceptions from the
                // platform are logged and swallowed, so a notification never breaks the caller.
                Notifier?.Show(notificationKind, title, message);
            }
            catch (Exception ex)
            {
                LogHelpers.ErrorMessage("NotificationHelpers::ShowNotification", ex.Message);
            }
        }
        #endregion
    }
}
