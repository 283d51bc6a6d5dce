/*
 * Holds the options for a device update lookup. The media link is on and EAP is off by default,
 * and the serial, version name, configured versions and a force-latest flag are optional.
 */
namespace UpdateAPI.Domain.Models.Requests;

public class DeviceUpdateQueryInfo
{
    public bool IncludeMediaLink { get; set; } = true;    
    public string? SerialNulber { get; set; }
    public bool IsEAPDevice { get; set; } = false;
    public string? VersionName { get; set; }
    public string[]? ConfiguredVersions { get; set; }
    public bool ForceUpdateToLatest { get; set; }
}
