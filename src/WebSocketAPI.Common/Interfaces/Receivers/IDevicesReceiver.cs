/*
 * Declares the callbacks a client registers, through TypedSignalR.Client's [Receiver] attribute,
 * to handle devices-hub messages. Most On-methods match an IDevicesHub method by name but drop its
 * userId.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TypedSignalR.Client;
using WebSocketAPI.Common.Models.DTOs;

namespace WebSocketAPI.Common.Interfaces.Receivers;

[Receiver]
public interface IDevicesReceiver : IHubReceiver
{
    Task OnGetConnectedDevices();
    Task OnUpdateDevice(DeviceDTO device);
    Task OnSpecificUpdateDevice(DeviceDTO device, DeviceUpdateDTO update);
    Task OnChangeSerialNumber(DeviceDTO device, string newSerialNumber);
    /// <summary>
    /// Counterpart of IDevicesHub.SendRawModbusCommand, without the userId.
    /// </summary>
    Task OnRawModbusCommandReceived(DeviceDTO device, ModbusCommandDTO modbusCommand);
    Task OnRestartInBootMode(DeviceDTO device, BootModeDTO bootMode);
    Task OnRestartInApplicationMode(DeviceDTO device, ApplicationModeDTO applicationMode);
    
    Task OnDeviceUpdatesAvailable(DeviceDTO device, List<DeviceUpdateDTO> updates);
    /// <summary>
    /// Unlike the hub's DeviceConnected, this callback also receives a userId.
    /// </summary>
    Task OnDeviceConnected(string userId, DeviceDTO device, Models.Enums.DeviceConnectionModes connectionMode);
    Task OnDeviceDisconnected(DeviceDTO device);

    Task OnDeviceTaskStarted(DeviceDTO device, DeviceTaskDTO task);
    Task OnDeviceTaskProgressChanged(DeviceDTO device, DeviceTaskDTO task);
    Task OnDeviceTaskCompleted(DeviceDTO device, DeviceTaskDTO task);
}
