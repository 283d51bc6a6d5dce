using Zalvimex.Common.Shared.Platform;
using System.Management;
using System.Runtime.Versioning;

namespace Zalvimex.Platform.Windows;

/// <summary>
/// Hardware description read from WMI: the processor id and the machine's firmware UUID. Falls back
/// to <see cref="FallbackMachineFingerprint"/> when WMI cannot answer.
/// </summary>
[SupportedOSPlatform("windows")]
public class WmiMachineFingerprint : IMachineFingerprint
{
    public string GetHardwareDescription()
    {
        try
        {
            return $"CPU >> {Read("Win32_Processor", "ProcessorId")}\nUUID >> {Read("Win32_ComputerSystemProduct", "UUID")}";
        }
        catch (ManagementException)
        {
            return new FallbackMachineFingerprint().GetHardwareDescription();
        }
    }

    // Several instances (e.g. one per processor socket) are joined in WMI order.
    private static string Read(string wmiClass, string property)
    {
        using var searcher = new ManagementObjectSearcher($"SELECT {property} FROM {wmiClass}");
        var values = new List<string?>();
        foreach (ManagementObject item in searcher.Get())
        {
            values.Add(item[property]?.ToString()?.Trim());
        }

        return string.Join(",", values);
    }
}
