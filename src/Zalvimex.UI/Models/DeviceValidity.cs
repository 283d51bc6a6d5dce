/*
 * Observable pair of a device's days left before its calibration becomes invalid and its
 * calibration status.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Zalvimex.Services.Shared.Models.Requests.SeriesService;

namespace Zalvimex.Models;

public partial class DeviceValidity : ObservableObject
{
    [ObservableProperty] public int daysBeforeInvalidCalibration;
    [ObservableProperty] public CalibrationStatus status;
}
