/*
 * Describes a connected device by its AtDevice link, the series, updates and calibration validity
 * attached to it, and its background task, which can be checked for running before ejecting.
 */
using UpdateAPI.Domain.Models.DTOs;
using Zalvimex.Modbus.Shared.Models;
using Zalvimex.Services.Shared.Models.Requests.SeriesService;

namespace Zalvimex.Business.Shared.Models
{
    public interface IDevice
    {
        IAtDevice AtDevice { get; }
        /// <summary>
        /// These three are settable, unlike AtDevice and BackgroundTask.
        /// </summary>
        Serie Serie { get; set; }
        List<DeviceUpdateDTO> AvailableUpdates { get; set; }
        OwnedDeviceValidityDTO DeviceValidity { get; set; }
        IBackgroundTask BackgroundTask { get; }

        bool IsBackgroundTaskRunning();

        /// <summary>
        /// Eject reports success as a bool rather than throwing.
        /// </summary>
        bool Eject();
    }
}
