/*
 * Sends device-related calls from this client to the server hub through a generated proxy, using
 * the SignalR connection that the base classes build and keep alive. The hub URL comes from
 * DevicesHubUrl in the settings. When the base class builds the connection it calls CreateProxy
 * and then CreateSubscription, which fill HubProxy and bind the registered receiver for calls
 * coming from the server. Every call below is sent only while the connection state is Connected;
 * otherwise it completes at once without sending anything. Failures are logged, not thrown, so a
 * caller cannot tell a sent call from a skipped one.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using WebSocketAPI.Common.Interfaces.Hubs;
using WebSocketAPI.Common.Interfaces.Receivers;
using WebSocketAPI.Common.Models.DTOs;
using WebSocketAPI.Common.Models.Enums;
using WebSocketAPI.Client.SignalR.Configuration;
using WebSocketAPI.Client.Shared.Interfaces;
using WebSocketAPI.Client.Shared.Interfaces.Clients;
using TypedSignalR.Client;

namespace WebSocketAPI.Client.SignalR.Clients
{
    public class DevicesSignalRClient : HubSignalRClientBase<IDevicesHub, IDevicesReceiver>, IDevicesClient
    {
        /// <summary>
        /// CurrentValue is read only once here, so a settings change after construction does not
        /// move this instance to another hub URL.
        /// </summary>
        public DevicesSignalRClient(ILogger<DevicesSignalRClient> logger, IOptionsMonitor<SignalRSettings> signalRSettings, ITokenProvider tokenProvider) : base(logger, signalRSettings.CurrentValue.DevicesHubUrl!, tokenProvider)
        {
        }

        /// <summary>
        /// Receiver is read at this moment, which happens only when the connection is first built;
        /// RegisterReceiver must therefore be called before the first StartAsync, and a later
        /// RegisterReceiver does not rebind. The returned handle is what DisposeAsync releases and
        /// what InternalStart requires to be non-null.
        /// </summary>
        protected override void CreateSubscription()
        {
            Subscription = HubConnection!.Register(Receiver);
        }

        /// <summary>
        /// Every send method below calls through this proxy, which is bound to the same
        /// HubConnection.
        /// </summary>
        protected override void CreateProxy()
        {
            HubProxy = HubConnection!.CreateHubProxy<IDevicesHub>();
        }

        /// <summary>
        /// All methods in this class share one pattern: check IsConnected once, await the hub
        /// invocation, and log any exception.
        /// </summary>
        public async Task ChangeSerialNumber(string userId, DeviceDTO device, string newSerialNumber)
        {
            try
            {
                // The state is checked only once, so a connection that drops between the check and
                // the send throws inside the invocation and ends in the catch.
                if (IsConnected)
                {
                    await HubProxy!.ChangeSerialNumber(userId, device, newSerialNumber);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, ex.Message);
            }
        }

        /// <summary>
        /// An empty updates list is passed through unchanged; nothing here checks its contents.
        /// </summary>
        public async Task DeviceUpdatesAvailable(DeviceDTO device, List<DeviceUpdateDTO> updates)
        {
            try
            {
                if (IsConnected)
                {
                    await HubProxy!.DeviceUpdatesAvailable(device, updates);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, ex.Message);
            }
        }

        /// <summary>
        /// connectionMode is forwarded as it is; this class places no limits on its value.
        /// </summary>
        public async Task DeviceConnected(DeviceDTO device, DeviceConnectionModes connectionMode)
        {
            try
            {
                if (IsConnected)
                {
                    await HubProxy!.DeviceConnected(device, connectionMode);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, ex.Message);
            }
        }

        public async Task DeviceDisconnected(DeviceDTO device)
        {
            try
            {
                if (IsConnected)
                {
                    await HubProxy!.DeviceDisconnected(device);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, ex.Message);
            }
        }

        public async Task DeviceTaskCompleted(DeviceDTO device, DeviceTaskDTO task)
        {
            try
            {
                if (IsConnected)
                {
                    await HubProxy!.DeviceTaskCompleted(device, task);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, ex.Message);
            }
        }

        public async Task DeviceTaskProgressChanged(DeviceDTO device, DeviceTaskDTO task)
        {
            try
            {
                if (IsConnected)
                {
                    await HubProxy!.DeviceTaskProgressChanged(device, task);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, ex.Message);
            }
        }

        /// <summary>
        /// The name DeviceTaskStared matches the hub interface method it calls.
        /// </summary>
        public async Task DeviceTaskStared(DeviceDTO device, DeviceTaskDTO task)
        {
            try
            {
                if (IsConnected)
                {
                    await HubProxy!.DeviceTaskStared(device, task);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, ex.Message);
            }
        }

        /// <summary>
        /// The Modbus command is forwarded as it is; any checking of it happens outside this class.
        /// </summary>
        public async Task SendRawModbusCommand(string userId, DeviceDTO device, ModbusCommandDTO modbusCommand)
        {
            try
            {
                if (IsConnected)
                {
                    await HubProxy!.SendRawModbusCommand(userId, device, modbusCommand);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, ex.Message);
            }
        }

        public async Task RestartInBootMode(string userId, DeviceDTO device, BootModeDTO bootMode)
        {
            try
            {
                if (IsConnected)
                {
                    await HubProxy!.RestartInBootMode(userId, device, bootMode);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, ex.Message);
            }
        }

        public async Task RestartInApplicationMode(string userId, DeviceDTO device, ApplicationModeDTO applicationMode)
        {
            try
            {
                if (IsConnected)
                {
                    await HubProxy!.RestartInApplicationMode(userId, device, applicationMode);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, ex.Message);
            }
        }

        /// <summary>
        /// Only the invocation is awaited; nothing is handed back to the caller.
        /// </summary>
        public async Task GetConnectedDevices(string userId)
        {
            try
            {
                if (IsConnected)
                {
                    await HubProxy!.GetConnectedDevices(userId);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, ex.Message);
            }
        }

        public async Task UpdateDevice(string userId, DeviceDTO device)
        {
            try
            {
                if (IsConnected)
                {
                    await HubProxy!.UpdateDevice(userId, device);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, ex.Message);
            }
        }

        /// <summary>
        /// Sends a single update for the device, where DeviceUpdatesAvailable sends a list.
        /// </summary>
        public async Task SpecificUpdateDevice(string userId, DeviceDTO device, DeviceUpdateDTO update)
        {
            try
            {
                if (IsConnected)
                {
                    await HubProxy!.SpecificUpdateDevice(userId, device, update);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, ex.Message);
            }
        }
    }
}
