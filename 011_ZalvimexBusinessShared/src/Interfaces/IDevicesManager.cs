using Zalvimex.Business.Shared.Models;
using Zalvimex.Business.Shared.Models.Event;

namespace Zalvimex.Business.Shared.Interfaces;

public interface IDevicesManager
{
    /// <summary>
    /// Start and completion share one argument type; only completion fills SerialNumber and
    /// IsSuccess.
    /// </summary>
    event EventHandler<IdentificationEventArgs> OnDeviceIdentificationStarted;
    event EventHandler<IdentificationEventArgs> OnDeviceIdentificationCompleted;
    event EventHandler<UpdateAttachedToDeviceEventArgs> OnUpdatesAttachedToDevice;
    event EventHandler<DeviceValidityAttachedToDeviceEventArgs> OnDeviceValidityAttachedToDevice;
    event EventHandler<DeviceEjectedEventArgs> OnDeviceEjected;

    void DeviceEjected(string protocolIdOrSerialNumber);

    void DeviceIdentificationStarted(string protocolId);

    /// <summary>
    /// Identification is keyed by protocol id until a serial number is known, so removal and lookup
    /// come in both forms.
    /// </summary>
    void DeviceIdentificationCompleted(string protocolId, string serialNumber, bool isSuccess);

    void AddDevice(IDevice device);

    void RemoveDeviceByProtocolId(string protocolId);

    void RemoveDeviceBySerialNumber(string serialNumber);

    IDevice GetDeviceByProtocolId(string protocolId);

    IDevice GetDeviceBySerialNumber(string serialNumber);

    IEnumerable<IDevice> GetConnectedDevices();

    /// <summary>
    /// Returns only serial numbers, so devices not yet identified by serial are not listed.
    /// </summary>
    IEnumerable<string> GetConnectedSerialNumbersAndComplete();
}
