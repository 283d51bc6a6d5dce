/*
 * Static entry points that let callers holding only an IServiceProvider drive the window service.
 * Each method resolves IWindowService inside the delegate passed to UiPlatform.Invoke and calls
 * one method on it. The calls show the main window, show a settings tab, show a device settings
 * tab, or close a device tab by COM port. GetRequiredService throws if no IWindowService is
 * registered.
 */
using Microsoft.Extensions.DependencyInjection;
using Zalvimex.Common.Shared.Models;
using Zalvimex.Services;
using Zalvimex.ViewModels.UserControls;
using System;

namespace Zalvimex.ViewModels.Helpers
{
    public static class MainWindowHelpers
    {
        #region Main window helpers
        /// <summary>
        /// Display main window
        /// </summary>
        public static void ShowMainWindow(IServiceProvider serviceProvider)
        {
            UiPlatform.Invoke(() =>
            {
                var windowService = serviceProvider.GetRequiredService<IWindowService>();

                windowService.ShowMainWindow();
            });
        }

        /// <summary>
        /// Display settings window
        /// </summary>
        public static void ShowSettingsWindow(IServiceProvider serviceProvider, int selectedTabIndex = 0)
        {
            // selectedTabIndex defaults to 0 and is passed unchanged to ShowSettings.
            UiPlatform.Invoke(() =>
            {
                var windowService = serviceProvider.GetRequiredService<IWindowService>();

                windowService.ShowSettings(selectedTabIndex);
            });
        }

        /// <summary>
        /// Show a device settings tab and bring the window forward
        /// </summary>
        public static void ShowDeviceSettingsWindow(IServiceProvider serviceProvider, string serialNumber, string comPort)
        {
            // When DesktopWindowService is the window service, this call opens the device tab
            // first and then raises the main window.
            UiPlatform.Invoke(() =>
            {
                var windowService = serviceProvider.GetRequiredService<IWindowService>();

                windowService.ShowDeviceSettings(serialNumber, comPort);
            });
        }

        /// <summary>
        /// Close the device settings tab for a COM port
        /// </summary>
        public static void CloseDeviceSettingsWindow(IServiceProvider serviceProvider, string comPort)
        {
            UiPlatform.Invoke(() =>
            {
                var windowService = serviceProvider.GetRequiredService<IWindowService>();

                // Only the COM port identifies the tab to close; no serial number is needed.
                windowService.CloseDeviceSettings(comPort);
            });
        }
        #endregion
    }
}
