using System.Globalization;
using System.Runtime.InteropServices;

using Zalvimex.Common.Shared.Models;

namespace Zalvimex.Common.Shared.Platform;

/// <summary>
/// The runtime's own view of the host. Useful directly on non-Windows hosts, where the
/// Windows-only WMI queries legacy apps perform are unavailable.
/// </summary>
public class RuntimeSystemInformation : ISystemInformation {
    /// <summary>
    /// Overridable so a host can supply richer details, such as from platform queries.
    /// </summary>
    public virtual OperatingDetails GetSystemDetails() {
        return new OperatingDetails {
            Caption = RuntimeInformation.OSDescription,
            Version = Environment.OSVersion.Version.ToString(),
            Build = Environment.OSVersion.Version.Build.ToString(CultureInfo.InvariantCulture),
            Type = GetOsFamily(),
            // OS architecture (x64/arm64 …), the closest runtime-level equivalent
            // of the CPU architecture a desktop app would report.
            Architecture = RuntimeInformation.OSArchitecture.ToString(),
            Language = CultureInfo.CurrentUICulture.Name,
        };
    }

    public static string GetOsFamily() {
        // Android is checked before Linux because Android may also be reported as Linux by broader
        // checks.
        if (OperatingSystem.IsAndroid()) {
            return "Android";
        }

        if (OperatingSystem.IsMacOS()) {
            return "macOS";
        }

        if (OperatingSystem.IsLinux()) {
            return "Linux";
        }

        return OperatingSystem.IsWindows() ? "Windows" : "Unknown";
    }
}
