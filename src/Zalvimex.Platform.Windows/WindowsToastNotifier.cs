/*
 * Shows Windows toast notifications under a fixed AppUserModelId. The first Show call runs a
 * one-time setup: it registers the id with a display name and an optional icon under the user's
 * classes key, assigns the id to the process and creates the notifier. If that setup fails, every
 * later Show does nothing. Each notification is ToastGeneric XML with the title and message
 * escaped.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using Zalvimex.Common.Shared.Platform;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security;
using Windows.Data.Xml.Dom;
using Windows.UI.Notifications;

namespace Zalvimex.Platform.Windows
{
    /// <summary>
    /// <see cref="ISystemNotifier"/> implemented through Windows toast notifications.
    /// Registers an AppUserModelId so the toasts are attributed to Zalvimex.
    /// </summary>
    [SupportedOSPlatform("windows10.0.19041.0")]
    public sealed partial class WindowsToastNotifier : ISystemNotifier
    {
        public const string AppUserModelId = "TELNEVAN.ZalvimexV2";

        private const string DisplayName = "Zalvimex";

        private readonly ILogger<WindowsToastNotifier> _logger;
        /// <summary>
        /// Lazy defers the registry and shell work until a notification is actually shown. It also
        /// caches the result, including a null from a failed setup, so setup is never retried.
        /// </summary>
        private readonly Lazy<ToastNotifier?> _notifier;

        public WindowsToastNotifier(ILogger<WindowsToastNotifier> logger, IAppPaths appPaths)
        {
            _logger = logger;
            _notifier = new Lazy<ToastNotifier?>(() => CreateNotifier(Path.Combine(appPaths.DataDirectory, WindowsPlatform.NotificationIconFileName)));
        }

        [LibraryImport("shell32.dll", StringMarshalling = StringMarshalling.Utf16)]
        private static partial int SetCurrentProcessExplicitAppUserModelID(string appId);

        private ToastNotifier? CreateNotifier(string iconPath)
        {
            try
            {
                using RegistryKey key = Registry.CurrentUser.CreateSubKey($@"Software\Classes\AppUserModelId\{AppUserModelId}")!;
                key.SetValue("DisplayName", DisplayName);
                // The icon path names the file that platform initialization writes into the data
                // directory. When that file is missing, no IconUri is set and the default toast
                // icon is used.
                if (File.Exists(iconPath))
                {
                    key.SetValue("IconUri", iconPath);
                }

                // Gives the running process the same id that the notifier is created with below,
                // tying both to the registry entry written above.
                SetCurrentProcessExplicitAppUserModelID(AppUserModelId);
                return ToastNotificationManager.CreateToastNotifier(AppUserModelId);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to register the toast notifier");
                return null;
            }
        }

        public void Show(SystemNotificationKind kind, string title, string message)
        {
            ToastNotifier? notifier = _notifier.Value;
            if (notifier is null)
            {
                return;
            }

            try
            {
                // Escaping the title and message keeps characters such as < or & from breaking the
                // XML; a LoadXml or Show failure is only logged.
                var xml = new XmlDocument();
                xml.LoadXml(
                    $"""
                    <toast>
                      <visual>
                        <binding template="ToastGeneric">
                          <text>{SecurityElement.Escape(title)}</text>
                          <text>{SecurityElement.Escape(message)}</text>
                        </binding>
                      </visual>
                      <audio src="ms-winsoundevent:Notification.Default" loop="false"/>
                    </toast>
                    """);

                notifier.Show(new ToastNotification(xml));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to show a toast notification");
            }
        }
    }
}
