/*
 * Declares asynchronous device operations addressed by a protocol id, a serial number, or a single
 * string parameter named for either one; only IsConnected, EjectDeviceAsync and
 * RetrieveSeriesRelatedToDevice return a bool result, and the rest return a bare Task.
 */
namespace Zalvimex.Business.Shared.Interfaces;

public interface IDevicesBusiness
{
    Task<bool> IsConnected(string serialNumber);

    Task IdentifyDeviceAsync(string protocolId);

    Task CheckDeviceReadyAsync(string serialNumber);

    Task SynchronizeDeviceAsync(string serialNumber);

    Task<bool> EjectDeviceAsync(string protocolIdOrSerialNumber);

    Task RemoveDeviceByProtocolIdAsync(string protocolId);

    Task RemoveDeviceBySerialNumberAsync(string serialNumber);

    Task<bool> RetrieveSeriesRelatedToDevice(string serialNumber);

    Task SendConnectedDevicesAsync();

    Task ChangeSerialNumberAsync(string protocolIdOrSerialNumber, string newSerialNumber);

    Task ExecuteRawModbusCommandAsync(string protocolIdOrSerialNumber, string rawCommand);

    /// <summary>
    /// Both restart methods take their timeout as an int count of milliseconds.
    /// </summary>
    Task RestartInBootModeAsync(string protocolIdOrSerialNumber, int timeoutMs);

    Task RestartInApplicationModeAsync(string protocolIdOrSerialNumber, int timeoutMs);
}
