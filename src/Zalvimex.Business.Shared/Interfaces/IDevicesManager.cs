/*
 * Declares a registry of devices looked up by protocol id or serial number, plus events that
 * report identification, ejection, serial-number changes, background task progress and attached
 * updates or validity data to subscribers. Each Attach method addresses its device by serial
 * number rather than protocol id.
 */
using Zalvimex.Business.Shared.Models;
using Zalvimex.Business.Shared.Models.Event;
using Zalvimex.Modbus.Shared.Models.Events;
using Zalvimex.Services.Shared.Models.Requests.SeriesService;
using UpdateAPI.Domain.Models.DTOs;

namespace Zalvimex.Business.Shared.Interfaces;

public interface IDevicesManager
{
    /// <summary>
    /// DeviceIdentificationStarted receives only a protocol id, while DeviceIdentificationCompleted
    /// also receives the serial number and success flag that IdentificationEventArgs can carry.
    /// </summary>
    event EventHandler<IdentificationEventArgs> OnDeviceIdentificationStarted;
    event EventHandler<IdentificationEventArgs> OnDeviceIdentificationCompleted;
    event EventHandler<UpdateAttachedToDeviceEventArgs> OnUpdatesAttachedToDevice;
    event EventHandler<DeviceValidityAttachedToDeviceEventArgs> OnDeviceValidityAttachedToDevice;
    event EventHandler<DeviceEjectedEventArgs> OnDeviceEjected;
    /// <summary>
    /// All three background task events share one argument type, so a single handler can serve
    /// start, progress and completion.
    /// </summary>
    event EventHandler<BackgroundTaskProgressDataEventArgs> OnBackgroundTaskStarted;
    event EventHandler<BackgroundTaskProgressDataEventArgs> OnBackgroundTaskProgress;
    event EventHandler<BackgroundTaskProgressDataEventArgs> OnBackgroundTaskCompleted;
    event EventHandler<DeviceSerialNumberChangedEventArgs> OnDeviceSerialNumberChanged;

    void DeviceEjected(string protocolIdOrSerialNumber);

    void DeviceIdentificationStarted(string protocolId);

    void DeviceIdentificationCompleted(string protocolId, string serialNumber, bool isSuccess);

    void AddDevice(IDevice device);

    void RemoveDeviceByProtocolId(string protocolId);

    void RemoveDeviceBySerialNumber(string serialNumber);

    IDevice GetDeviceByProtocolId(string protocolId);

    IDevice GetDeviceBySerialNumber(string serialNumber);

    IEnumerable<IDevice> GetConnectedDevices();

    IEnumerable<string> GetConnectedSerialNumbersAndComplete();

    void AttachSerieToDevice(string serialNumber, Serie serie);

    void AttachUpdatesToDevice(string serialNumber, List<DeviceUpdateDTO> updates);

    void AttachDeviceValidityToDevice(string serialNumber, OwnedDeviceValidityDTO deviceValidity);
}
