/*
 * Exposes two optional override strings, each read again on every property access from a named
 * value under a fixed current-user key. A missing key, a missing value or any registry error
 * yields null.
 */
using Microsoft.Win32;
using Zalvimex.Common.Shared.Platform;
using System;
using System.Runtime.Versioning;

namespace Zalvimex.Platform.Windows
{
    /// <summary>
    /// Enforced overrides read from the registry.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class RegistryLocalOverrides : ILocalOverrides
    {
        private const string RegistryKey = @"SOFTWARE\Zalvimex";

        private const string EnforcedEnvironmentValue = "EnforcedEnvironment";
        private const string EnforcedProxyUrlValue = "EnforceProxyURL";

        public string? EnforcedEnvironment => ReadString(EnforcedEnvironmentValue);

        public string? EnforcedProxyUrl => ReadString(EnforcedProxyUrlValue);

        private static string? ReadString(string valueName)
        {
            try
            {
                using RegistryKey? key = Registry.CurrentUser.OpenSubKey(RegistryKey);
                object? value = key?.GetValue(valueName);
                // Values that are not strings, such as DWORDs, are converted to their string form
                // rather than rejected.
                return value is null ? null : Convert.ToString(value);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
