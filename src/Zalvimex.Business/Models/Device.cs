/*
 * Wraps a connected device and adds the state the business layer tracks for it: a snapshot of the
 * latest background task and attached series, update and validity data. The constructor subscribes
 * to the device's three background task events, so BackgroundTask always mirrors the most recent
 * one. Eject releases the tool before disconnecting.
 */
using Zalvimex.Business.Shared.Models;
using Zalvimex.Modbus.Shared.Models;
using Zalvimex.Modbus.Shared.Models.Events;
using Zalvimex.Services.Shared.Models.Requests.SeriesService;
using UpdateAPI.Domain.Models.DTOs;

namespace Zalvimex.Business.Models
{
    public class Device : IDevice
    {
        private readonly IAtDevice _device;
        private readonly IBackgroundTask _backgroundTask = new BackgroundTask();

        private Serie _serie = null;
        private List<DeviceUpdateDTO> _availableUpdates = null;
        private OwnedDeviceValidityDTO _deviceValidity = null;

        public Device( IAtDevice device )
        {
            _device = device;
            _device.OnBackgroundTaskStarted += OnBackgroundTaskEvent;
            _device.OnBackgroundTaskProgress += OnBackgroundTaskEvent;
            _device.OnBackgroundTaskCompleted += OnBackgroundTaskEvent;
        }

        /// <summary>
        /// Every event overwrites all three fields, so after completion the snapshot holds the
        /// completed event's values. Null additional information is stored as an empty string.
        /// </summary>
        public void OnBackgroundTaskEvent(object sender, BackgroundTaskProgressDataEventArgs e)
        {
            _backgroundTask.TaskType = e.BackgroundTaskType;
            _backgroundTask.Percent = e.ProgressPercent;
            _backgroundTask.AdditionalData = e.ProgressAdditionalInformation ?? string.Empty;
        }

        public IAtDevice AtDevice => _device;
        public IBackgroundTask BackgroundTask => _backgroundTask;
        public Serie Serie { get => _serie; set => _serie = value; }
        public List<DeviceUpdateDTO> AvailableUpdates { get => _availableUpdates; set => _availableUpdates = value; }
        public OwnedDeviceValidityDTO DeviceValidity { get => _deviceValidity; set => _deviceValidity = value; }

        /// <summary>
        /// Asks the underlying device instead of reading the snapshot, which has no running flag.
        /// </summary>
        public bool IsBackgroundTaskRunning() => AtDevice.IsBackgroundTaskRunning();

        /// <summary>
        /// If the tool is not released the device stays connected and false is returned. Otherwise
        /// it disconnects and returns true without checking the disconnect.
        /// </summary>
        public bool Eject()
        {
            if (!_device.ReleaseTool())
            {
                return false;
            }

            _device.Disconnect();
            return true;
        }
    }
}
