using Microsoft.Extensions.DependencyInjection;
using Microsoft.Win32;
using Zalvimex.Authentication.Shared.Interfaces;
using Zalvimex.Common.Shared.Platform;
using Zalvimex.Modbus.Shared.Interfaces.Serial;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;

namespace Zalvimex.Platform.Windows
{
    /// <summary>
    /// Windows platform initialization. Call <see cref="Initialize"/>
    /// as early as possible in the process, before any Zalvimex code dereferences <see cref="ZalvimexPlatform"/>.
    /// </summary>
    [SupportedOSPlatform("windows10.0.19041.0")]
    public static partial class WindowsPlatform
    {
        public const string NotificationIconFileName = "zalvimex.png";

        // DWM window attribute announcing how the window corners should be rounded.
        private const int DwmwaWindowCornerPreference = 33;

        // Round the corners.
        private const int DwmwcpRound = 2;

        [LibraryImport("dwmapi.dll")]
        private static partial int DwmSetWindowAttribute(IntPtr hwnd, int attribute, ref int value, int size);

        /// <summary>
        /// Rounds the corners of the given window. Silently ignored where the attribute is not
        /// supported, such as Windows 10.
        /// </summary>
        public static void RoundWindowCorners(IntPtr hwnd)
        {
            // Build 22000 is the first Windows 11 build; earlier builds do not support this
            // attribute.
            if (!OperatingSystem.IsWindowsVersionAtLeast(10, 0, 22000))
            {
                return;
            }

            int value = DwmwcpRound;
            // The HRESULT is ignored because rounding is cosmetic.
            DwmSetWindowAttribute(hwnd, DwmwaWindowCornerPreference, ref value, sizeof(int));
        }

        /// <summary>
        /// Points the globals at their Windows implementations.
        /// </summary>
        public static void Initialize(Stream? notificationIcon)
        {
            // Paths must be set first because the migration and the icon write below depend on the
            // config and data directories.
            ZalvimexPlatform.Paths = DefaultAppPaths.ForCurrentUser();
            ZalvimexPlatform.Fingerprint = new WmiMachineFingerprint();
            ZalvimexPlatform.SystemInformation = new WmiSystemInformation();
            ZalvimexPlatform.LocalOverrides = new RegistryLocalOverrides();

            MigrateUserConfiguration();
            // Deletes the whole zalvimex URL scheme registration under the user's classes, if
            // present.
            RemoveLegacyCustomProtocol();
            // Written here so the toast notifier finds the file when it registers its icon.
            WriteNotificationIcon(notificationIcon);
        }

        /// <summary>
        /// Registers the Windows implementations of the platform abstractions.
        /// </summary>
        public static void RegisterWindowsPlatform(this IServiceCollection services)
        {
            services.AddSingleton<IRefreshTokenStore, RegistryRefreshTokenStore>();
            services.AddSingleton<ISerialPortEnumerator, WmiSerialPortEnumerator>();
            services.AddSingleton<IGeolocationProvider, WindowsGeolocationProvider>();
            services.AddSingleton<IAutoStartService, RegistryAutoStartService>();
            services.AddSingleton<ISystemNotifier, WindowsToastNotifier>();
        }

        // The user configuration appsettings.user.json used to sit next to the executable.
        // Copy the old file to the config directory if the new one does not exist yet.
        private static void MigrateUserConfiguration()
        {
            try
            {
                string legacyFile = Path.Combine(AppContext.BaseDirectory, "appsettings.user.json");
                string newFile = Path.Combine(ZalvimexPlatform.Paths.ConfigDirectory, "appsettings.user.json");
                // An existing new file is never overwritten, so the user's later settings are
                // kept.
                if (File.Exists(legacyFile) && !File.Exists(newFile))
                {
                    File.Copy(legacyFile, newFile);
                }
            }
            catch (Exception)
            {
                // migration is best effort
            }
        }

        private static void RemoveLegacyCustomProtocol()
        {
            try
            {
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\Classes\zalvimex", throwOnMissingSubKey: false);
            }
            catch (Exception)
            {
                // registration not accessible
            }
        }

        private static void WriteNotificationIcon(Stream? notificationIcon)
        {
            if (notificationIcon is null)
            {
                return;
            }

            try
            {
                // Overwrites the icon on every start so it follows the shipped resource.
                using var file = File.Create(Path.Combine(ZalvimexPlatform.Paths.DataDirectory, NotificationIconFileName));
                notificationIcon.CopyTo(file);
            }
            catch (IOException)
            {
                // icon is optional, the default toast icon is used instead
            }
        }
    }
}
