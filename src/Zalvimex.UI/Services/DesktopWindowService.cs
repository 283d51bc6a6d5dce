/*
 * Extends the single view window service for the classic desktop lifetime. Each settings or dialog
 * call first lets the base class do its work, then brings the main window to the front so the user
 * sees the result. The main window comes from the desktop lifetime, and when the lifetime holds
 * none, it is restored from the App's DesktopMainWindow.
 */
using Avalonia;
using Avalonia.Controls;
using Microsoft.Extensions.Localization;
using Zalvimex.Common.Shared;
using Zalvimex.Common.Shared.Configuration;
using Zalvimex.Common.Shared.Models;
using Zalvimex.Logging.Helpers;
using Zalvimex.ViewModels;
using Zalvimex.ViewModels.Helpers;
using Zalvimex.Views;
using Zalvimex.Views.Controls;
using System;
using System.Threading.Tasks;

namespace Zalvimex.Services
{
    /// <summary>
    /// Single view window service on a desktop shell
    /// </summary>
    public class DesktopWindowService : SingleViewWindowService
    {
        public DesktopWindowService(IServiceProvider serviceProvider) : base(serviceProvider)
        {
        }

        /// <summary>
        /// Classic desktop lifetime (always present under UseDesktopLifetime)
        /// </summary>
        private static Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime Lifetime =>
            (Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime)Application.Current!.ApplicationLifetime!;

        /// <inheritdoc/>
        public override void ShowMainWindow()
        {
            // Restore the application's main window when the lifetime holds none
            Lifetime.MainWindow ??= (Application.Current as App)?.DesktopMainWindow;

            // Only a ChromeWindow can be pushed to the front. Any other window type, or null when
            // neither source had a window, is left alone.
            if (Lifetime.MainWindow is ChromeWindow chromeWindow)
            {
                chromeWindow.PushToFront();
            }
        }

        /// <inheritdoc/>
        public override void ShowSettings(int selectedTabIndex = 0)
        {
            // The base call selects the requested view first, and the window is raised afterwards.
            base.ShowSettings(selectedTabIndex);

            ShowMainWindow();
        }

        /// <inheritdoc/>
        public override void ShowDeviceSettings(string serialNumber, string comPort)
        {
            base.ShowDeviceSettings(serialNumber, comPort);

            ShowMainWindow();
        }

        /// <inheritdoc/>
        public override Task<bool> ConfirmAsync(string message)
        {
            // The base task is started and returned without being awaited, so the window comes
            // forward while the dialog is still pending, not after the user answers it.
            var task = base.ConfirmAsync(message);
            ShowMainWindow();
            return task;
        }

        /// <inheritdoc/>
        public override Task InformAsync(string message)
        {
            var task = base.InformAsync(message);
            ShowMainWindow();
            return task;
        }

        /// <inheritdoc/>
        public override Task<bool> ConfirmThenAsync(string message, Func<Task> onConfirmed)
        {
            // Same pattern as ConfirmAsync: onConfirmed runs inside the base task, which may
            // finish after the window has already been raised.
            var task = base.ConfirmThenAsync(message, onConfirmed);
            ShowMainWindow();
            return task;
        }
    }
}
