/*
 * Holds the in-memory list of connected devices and acts as one event hub for them. Callers report
 * identification and eject through methods that only raise events. Each added device's background
 * task and serial number events are re-raised by this manager. Series, update and validity data
 * are attached to a device found by serial number, and some of these attachments raise events.
 * Every access to the list takes a lock on the list itself.
 */
using Microsoft.Extensions.Logging;
using Zalvimex.Business.Shared.Interfaces;
using Zalvimex.Business.Shared.Models;
using Zalvimex.Business.Shared.Models.Event;
using Zalvimex.Modbus.Shared.Models.Events;
using Zalvimex.Services.Shared.Models.Requests.SeriesService;
using UpdateAPI.Domain.Models.DTOs;

namespace Zalvimex.Business.Managers
{
    public class DevicesManager( ILogger<DevicesManager> logger ) : IDevicesManager
    {
        private readonly ILogger<DevicesManager> _logger = logger;
        /// <summary>
        /// Serves as its own lock object. AddDevice does not check for duplicates, so lookups
        /// return the first match.
        /// </summary>
        private readonly List<IDevice> _devices = [];

        #region IDevicesManager events

        /// <summary>
        /// Starting with no handlers is fine because every raise uses ?.Invoke, so an event with no
        /// subscribers is a no-op.
        /// </summary>
        public event EventHandler<IdentificationEventArgs> OnDeviceIdentificationStarted = null;
        public event EventHandler<IdentificationEventArgs> OnDeviceIdentificationCompleted = null;

        public event EventHandler<BackgroundTaskProgressDataEventArgs> OnBackgroundTaskStarted = null;
        public event EventHandler<BackgroundTaskProgressDataEventArgs> OnBackgroundTaskProgress = null;
        public event EventHandler<BackgroundTaskProgressDataEventArgs> OnBackgroundTaskCompleted = null;
        
        public event EventHandler<UpdateAttachedToDeviceEventArgs> OnUpdatesAttachedToDevice = null;
        public event EventHandler<DeviceValidityAttachedToDeviceEventArgs> OnDeviceValidityAttachedToDevice = null;

        public event EventHandler<DeviceEjectedEventArgs> OnDeviceEjected = null;
        public event EventHandler<DeviceSerialNumberChangedEventArgs> OnDeviceSerialNumberChanged = null;

        #endregion

        /// <summary>
        /// Only raises the event; the list is unchanged, and removal needs a separate call to one
        /// of the Remove methods.
        /// </summary>
        public void DeviceEjected(string protocolIdOrSerialNumber)
        {
            OnDeviceEjected?.Invoke(this, new DeviceEjectedEventArgs { ProtocolIdOrSerialNumber = protocolIdOrSerialNumber });
        }

        public void DeviceIdentificationStarted(string protocolId)
        {
            OnDeviceIdentificationStarted?.Invoke(this, new IdentificationEventArgs { ProtocolId = protocolId });
        }

        public void DeviceIdentificationCompleted(string protocolId, string serialNumber, bool isSuccess)
        {
            OnDeviceIdentificationCompleted?.Invoke(this, new IdentificationEventArgs { 
                ProtocolId = protocolId,
                SerialNumber = serialNumber,
                IsSuccess = isSuccess
            });
        }

        /// <summary>
        /// Forwards the device's own events so subscribers of this manager receive background task
        /// and serial number events from every device, including subscribers attached later.
        /// </summary>
        public void AddDevice(IDevice device)
        {
            // Each lambda reads the manager's event field at the moment of raising, so subscribers
            // added after AddDevice still receive the event. The original sender is passed
            // through. Removing a device from the list does not detach these handlers.
            device.AtDevice.OnBackgroundTaskStarted += (sender, e) => OnBackgroundTaskStarted?.Invoke(sender, e);
            device.AtDevice.OnBackgroundTaskProgress += (sender, e) => OnBackgroundTaskProgress?.Invoke(sender, e);
            device.AtDevice.OnBackgroundTaskCompleted += (sender, e) => OnBackgroundTaskCompleted?.Invoke(sender, e);
            device.AtDevice.OnDeviceSerialNumberChanged += (sender, e) => OnDeviceSerialNumberChanged?.Invoke(sender, e);

            // Subscriptions above happen outside the lock; only the list mutation needs it.
            lock (_devices)
            {
                _devices.Add(device);
            }
        }

        public void RemoveDeviceByProtocolId(string protocolId)
        {
            lock (_devices)
            {
                // RemoveAll drops every entry with that protocol id, so duplicates added earlier
                // go together.
                _devices.RemoveAll(d => d.AtDevice.ProtocolId == protocolId);
            }
        }

        public void RemoveDeviceBySerialNumber(string serialNumber)
        {
            lock (_devices)
            {
                _devices.RemoveAll(d => d.AtDevice.SerialNumber == serialNumber);
            }
        }

        public IDevice GetDeviceByProtocolId(string protocolId)
        {
            IDevice device = null;

            lock (_devices)
            {
                device = _devices.FirstOrDefault(d => d.AtDevice.ProtocolId == protocolId);
            }

            return device;
        }

        public IEnumerable<IDevice> GetConnectedDevices()
        {
            IEnumerable<IDevice> devices = [];

            lock (_devices)
            {
                // ToList copies the list under the lock, so callers can enumerate the snapshot
                // while other threads add or remove devices.
                devices = _devices.ToList();
            }

            return devices;
        }

        public IDevice GetDeviceBySerialNumber(string serialNumber)
        {
            IDevice device = null;

            lock (_devices)
            {
                device = _devices.FirstOrDefault(d => d.AtDevice.SerialNumber == serialNumber);
            }

            return device;
        }

        /// <summary>
        /// Returns the union of each device's own serial number and its attached series serial
        /// number. The HashSet drops repeats, so a device "A" whose series is also "A" yields one
        /// entry.
        /// </summary>
        public IEnumerable<string> GetConnectedSerialNumbersAndComplete()
        {
            HashSet<string> serialNumbers = [];

            lock (_devices)
            {
                foreach (var device in _devices)
                {
                    serialNumbers.Add(device.AtDevice.SerialNumber);

                    if (device.Serie is not null)
                    {
                        serialNumbers.Add(device.Serie.SerialNumber);
                    }
                }
            }

            return serialNumbers;
        }

        /// <summary>
        /// With no device holding that serial number this silently does nothing and raises no
        /// event; only the first match is updated.
        /// </summary>
        public void AttachSerieToDevice(string serialNumber, Serie serie)
        {
            lock (_devices)
            {
                var device = _devices.FirstOrDefault(d => d.AtDevice.SerialNumber == serialNumber);

                if (device is null)
                {
                    return;
                }

                device.Serie = serie;
            }
        }

        public void AttachUpdatesToDevice(string serialNumber, List<DeviceUpdateDTO> updates)
        {
            lock (_devices)
            {
                var device = _devices.FirstOrDefault(d => d.AtDevice.SerialNumber == serialNumber);

                if (device is null)
                {
                    return;
                }

                device.AvailableUpdates = updates;
            }
            
            // Raised only when a device was found, and after the lock is released, so handlers run
            // without holding it.
            OnUpdatesAttachedToDevice?.Invoke(this, new UpdateAttachedToDeviceEventArgs
            {
                SerialNumber = serialNumber,
                Updates = updates
            });
        }

        public void AttachDeviceValidityToDevice(string serialNumber, OwnedDeviceValidityDTO deviceValidity)
        {
            lock (_devices)
            {
                var device = _devices.FirstOrDefault(d => d.AtDevice.SerialNumber == serialNumber);

                if (device is null)
                {
                    return;
                }

                device.DeviceValidity = deviceValidity;
            }
            
            // The event's serial number comes from the validity DTO, not from the serialNumber
            // parameter used for the lookup.
            OnDeviceValidityAttachedToDevice?.Invoke(this, new DeviceValidityAttachedToDeviceEventArgs
            {
                SerialNumber = deviceValidity.SerialNumber,
                DaysBeforeInvalidCalibration = deviceValidity.DaysBeforeInvalidCalibration,
                Status = deviceValidity.Status,
            });
        }
    }
}
