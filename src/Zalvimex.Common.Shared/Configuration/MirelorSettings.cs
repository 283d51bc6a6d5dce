/*
 * Holds the Mirelor service addresses: the root URL and the series-info, jobs, profile and
 * calibration-request URLs, all required at creation.
 */
namespace Zalvimex.Common.Shared.Configuration;

public class MirelorSettings
{
    public required string MirelorRootUrl { get; set; }

    public required string MirelorSeriesInfoUrl { get; set; }

    public required string MirelorJobsUrl { get; set; }

    public required string MirelorProfileUrl { get; set; }

    public required string MirelorCalibrationRequestUrl { get; set; }
}
