/*
 * Event data for a device's calibration validity: a required serial number, a status, and a day
 * count before calibration becomes invalid.
 */
using Zalvimex.Services.Shared.Models.Requests.SeriesService;

namespace Zalvimex.Business.Shared.Models.Event;

public class DeviceValidityAttachedToDeviceEventArgs : EventArgs
{
    public required string SerialNumber{ get; set; }
    public int DaysBeforeInvalidCalibration { get; set; }
    public CalibrationStatus Status { get; set; }
}
