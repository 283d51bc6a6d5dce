/*
 * Handles calls pushed from the devices hub by passing each command on to the business layer. Each
 * handler that forwards a device reduces its DeviceDTO to the serial number, so the business
 * methods identify devices by serial number alone. Device control goes to IDevicesBusiness:
 * listing connected devices, changing a serial number, raw Modbus commands and restarts in boot or
 * application mode. Firmware updates go to IUpdatesBusiness. Each forwarding handler awaits its
 * business call, so an exception thrown there reaches whatever invoked the handler.
 */
using Microsoft.Extensions.Logging;
using Zalvimex.Business.Shared.Interfaces;
using WebSocketAPI.Common.Interfaces.Receivers;
using WebSocketAPI.Common.Models.DTOs;
using WebSocketAPI.Common.Models.Enums;

namespace Zalvimex.WebSocket.SignalR.Receivers
{
    public class DevicesReceiver(IDevicesBusiness devicesBusiness, ILogger<DevicesReceiver> logger, IUpdatesBusiness updatesBusiness) : IDevicesReceiver
    {
        private readonly ILogger<DevicesReceiver> _logger = logger;
        private readonly IDevicesBusiness _devicesBusiness = devicesBusiness;
        private readonly IUpdatesBusiness _updatesBusiness = updatesBusiness;

        public async Task OnJoinGroupAdmin(string userId)
        {
        }

        public async Task OnLeaveGroupAdmin(string userId)
        {
        }

        public async Task OnJoinGroup(string userId)
        {
        }

        public async Task OnLeaveGroup(string userId)
        {
        }

        public async Task OnGetConnectedDevices()
        {
            await _devicesBusiness.SendConnectedDevicesAsync();
        }

        public async Task OnUpdateDevice(DeviceDTO device)
        {
            // Uses the overload that takes only a serial number and passes no update description,
            // unlike OnSpecificUpdateDevice.
            await _updatesBusiness.UpdateDeviceBySnAsync(device.SerialNumber);
        }

        public async Task OnSpecificUpdateDevice(DeviceDTO device, DeviceUpdateDTO update)
        {
            // Maps the hub's DeviceUpdateDTO field by field into the UpdateAPI domain type of the
            // same name, which nests name, hash and version under UpdateInfos. The full namespace
            // is written out because both types are called DeviceUpdateDTO.
            await _updatesBusiness.UpdateDeviceBySnAsync(device.SerialNumber, new UpdateAPI.Domain.Models.DTOs.DeviceUpdateDTO
            {
                MediaLink = update.MediaLink,
                UpdateInfos = new UpdateAPI.Domain.Models.DTOs.UpdateDetailsDTO
                {
                    Name = update.Name,
                    Hash = update.Hash,
                    Version = update.Version
                }
            });
        }

        public async Task OnChangeSerialNumber(DeviceDTO device, string newSerialNumber)
        {
            await _devicesBusiness.ChangeSerialNumberAsync(device.SerialNumber, newSerialNumber);
        }

        public async Task OnRawModbusCommandReceived(DeviceDTO device, ModbusCommandDTO modbusCommand)
        {
            // Only RawCommand is passed on, exactly as received; this handler does not parse or
            // validate it.
            await _devicesBusiness.ExecuteRawModbusCommandAsync(device.SerialNumber, modbusCommand.RawCommand);
        }

        public async Task OnRestartInBootMode(DeviceDTO device, BootModeDTO bootMode)
        {
            // The timeout from the DTO is passed on unchanged, with no range check in this class.
            await _devicesBusiness.RestartInBootModeAsync(device.SerialNumber, bootMode.TimeoutMs);
        }

        public async Task OnRestartInApplicationMode(DeviceDTO device, ApplicationModeDTO applicationMode)
        {
            await _devicesBusiness.RestartInApplicationModeAsync(device.SerialNumber, applicationMode.TimeoutMs);
        }

        public async Task OnDeviceUpdatesAvailable(DeviceDTO device, List<DeviceUpdateDTO> updates)
        {
        }

        public async Task OnDeviceConnected(string userId, DeviceDTO device, DeviceConnectionModes connectionMode)
        {
        }

        public async Task OnDeviceDisconnected(DeviceDTO device)
        {
        }

        public async Task OnDeviceTaskStarted(DeviceDTO device, DeviceTaskDTO task)
        {
        }

        public async Task OnDeviceTaskProgressChanged(DeviceDTO device, DeviceTaskDTO task)
        {
        }

        public async Task OnDeviceTaskCompleted(DeviceDTO device, DeviceTaskDTO task)
        {
        }
    }
}
