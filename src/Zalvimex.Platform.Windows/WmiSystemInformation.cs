/*
 * Reads operating-system details from the WMI Win32_OperatingSystem class, falling back to the
 * base class's details when the query throws a ManagementException or returns no instance.
 */
using Zalvimex.Common.Shared.Platform;
using Zalvimex.Common.Shared.Models;
using System.Management;
using System.Runtime.Versioning;

namespace Zalvimex.Platform.Windows;

[SupportedOSPlatform("windows")]
public class WmiSystemInformation : RuntimeSystemInformation
{
    public override OperatingDetails GetSystemDetails()
    {
        try
        {
            using var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem");
            var results = searcher.Get();

            // Only the first instance is used, because the loop returns on its first pass.
            foreach (ManagementObject os in results)
            {
                // ProductType goes through ToString instead of a string cast. Language is the
                // first MUILanguages entry, or null when that property is missing or empty.
                var details = new OperatingDetails
                {
                    Caption = os["Caption"] as string,
                    Version = os["Version"] as string,
                    Build = os["BuildNumber"] as string,
                    Type = os["ProductType"]?.ToString(),
                    Architecture = os["OSArchitecture"] as string,
                    Language = (os["MUILanguages"] as string[] ?? Array.Empty<string>()).FirstOrDefault()
                };

                return details;
            }
        }
        catch (ManagementException)
        {
        }

        return base.GetSystemDetails();
    }
}
