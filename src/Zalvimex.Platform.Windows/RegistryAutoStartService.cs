/*
 * Turns launch at login on or off through one named string value under a current-user Run key. The
 * key path defaults to the standard Run location but can be passed in. IsEnabled reads the value
 * back, and SetEnabled writes the quoted process path followed by an --autostart argument. Both
 * catch registry errors, log a warning and report false instead of throwing.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using Zalvimex.Common.Shared.Platform;
using System;
using System.Runtime.Versioning;

namespace Zalvimex.Platform.Windows
{
    /// <summary>
    /// Windows implementation of <see cref="IAutoStartService"/> using the
    /// current-user Run key.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class RegistryAutoStartService : IAutoStartService
    {
        private const string DefaultRunKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Run";
        private const string ValueName = "Zalvimex";

        private readonly ILogger<RegistryAutoStartService> _logger;
        private readonly string _runKeyPath;

        public RegistryAutoStartService(ILogger<RegistryAutoStartService> logger, string runKeyPath = DefaultRunKeyPath)
        {
            _logger = logger;
            _runKeyPath = runKeyPath;
        }

        public bool IsSupported => true;

        public bool IsEnabled
        {
            get
            {
                try
                {
                    using RegistryKey? runKey = Registry.CurrentUser.OpenSubKey(_runKeyPath);
                    // An absent key, an absent value, a non-string value and an empty string all
                    // count as disabled.
                    return !string.IsNullOrEmpty(runKey?.GetValue(ValueName) as string);
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Failed to read autostart registry value");
                    return false;
                }
            }
        }

        public bool SetEnabled(bool enabled)
        {
            try
            {
                using RegistryKey? runKey = Registry.CurrentUser.CreateSubKey(_runKeyPath, writable: true);
                if (runKey is null)
                {
                    return false;
                }

                if (enabled)
                {
                    string exePath = Environment.ProcessPath ?? string.Empty;
                    runKey.SetValue(ValueName, $"\"{exePath}\" --autostart");
                }
                else
                {
                    // Disabling an entry that is already absent is not an error, so the call still
                    // returns true.
                    runKey.DeleteValue(ValueName, throwOnMissingValue: false);
                }

                return true;
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to update autostart registry value (enabled={Enabled})", enabled);
                return false;
            }
        }
    }
}
