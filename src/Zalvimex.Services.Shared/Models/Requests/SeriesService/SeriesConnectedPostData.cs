/*
 * Device connection report: required serial number and software version, an optional database
 * version, two flags that default to true, and device audit statistics.
 */
using System.Collections.Generic;

namespace Zalvimex.Services.Shared.Models.Requests.SeriesService;

public class SeriesConnectedPostData
{
    public required string SerialNumber { get; set; }
    public required string SoftwareVersion { get; set; }
    public string DatabaseVersion { get; set; }

    public bool AvailableUpdate { get; set; } = true;
    public bool LatestDeviceCertificate { get; set; } = true;

    public List<DeviceStatistics> DevicesAudits { get; set; }
}
