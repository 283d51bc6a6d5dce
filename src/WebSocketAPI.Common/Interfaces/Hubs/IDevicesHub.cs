/*
 * Declares the client-callable methods of the devices hub. The [Hub] attribute lets
 * TypedSignalR.Client generate a typed proxy from this interface. Command methods take a userId,
 * the target DeviceDTO and, for most of them, a command payload. Group join and leave calls are
 * inherited from IHub.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TypedSignalR.Client;
using WebSocketAPI.Common.Models.DTOs;

namespace WebSocketAPI.Common.Interfaces.Hubs;

[Hub]
public interface IDevicesHub : IHub
{
    Task GetConnectedDevices(string userId);
    Task UpdateDevice(string userId, DeviceDTO device);
    Task SpecificUpdateDevice(string userId, DeviceDTO device, DeviceUpdateDTO update);
    Task ChangeSerialNumber(string userId, DeviceDTO device, string newSerialNumber);
    Task SendRawModbusCommand(string userId, DeviceDTO device, ModbusCommandDTO modbusCommand);
    Task RestartInBootMode(string userId, DeviceDTO device, BootModeDTO bootMode);
    Task RestartInApplicationMode(string userId, DeviceDTO device, ApplicationModeDTO applicationMode);
    
    /// <summary>
    /// These notifications carry only device data and take no userId, unlike the command methods
    /// above.
    /// </summary>
    Task DeviceUpdatesAvailable(DeviceDTO device, List<DeviceUpdateDTO> updates);
    Task DeviceConnected(DeviceDTO device, Models.Enums.DeviceConnectionModes connectionMode);
    Task DeviceDisconnected(DeviceDTO device);

    Task DeviceTaskStared(DeviceDTO device, DeviceTaskDTO task);
    Task DeviceTaskProgressChanged(DeviceDTO device, DeviceTaskDTO task);
    Task DeviceTaskCompleted(DeviceDTO device, DeviceTaskDTO task);
}
