/*
 * Sends calls through the IZalvimexHub proxy in the same way as the devices client, using the hub
 * URL from ZalvimexHubUrl. The base classes build the connection and call CreateProxy and then
 * CreateSubscription, and they handle starting, reconnecting and group membership. Each call is
 * sent only while connected; otherwise it completes without sending, and exceptions are logged,
 * not thrown.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using WebSocketAPI.Common.Interfaces.Hubs;
using WebSocketAPI.Common.Interfaces.Receivers;
using WebSocketAPI.Common.Models.DTOs;
using WebSocketAPI.Common.Models.DTOs.Zalvimex;
using WebSocketAPI.Client.SignalR.Configuration;
using WebSocketAPI.Client.Shared.Interfaces;
using WebSocketAPI.Client.Shared.Interfaces.Clients;
using TypedSignalR.Client;

namespace WebSocketAPI.Client.SignalR.Clients
{
    public class ZalvimexSignalRClient : HubSignalRClientBase<IZalvimexHub, IZalvimexReceiver>, IZalvimexClient
    {
        /// <summary>
        /// ZalvimexHubUrl is read once here; a null value fails only when the connection is built.
        /// </summary>
        public ZalvimexSignalRClient(ILogger<ZalvimexSignalRClient> logger, IOptionsMonitor<SignalRSettings> signalRSettings, ITokenProvider tokenProvider) : base(logger, signalRSettings.CurrentValue.ZalvimexHubUrl!, tokenProvider)
        {
        }

        /// <summary>
        /// Binds Receiver as it is when the connection is first built, so the receiver must be
        /// registered before the first StartAsync.
        /// </summary>
        protected override void CreateSubscription()
        {
            Subscription = HubConnection!.Register(Receiver);
        }

        /// <summary>
        /// All four send methods below call through this proxy.
        /// </summary>
        protected override void CreateProxy()
        {
            HubProxy = HubConnection!.CreateHubProxy<IZalvimexHub>();
        }

        /// <summary>
        /// The IsConnected check is made once, so a drop just before sending ends in the catch and
        /// is only logged.
        /// </summary>
        public async Task ZalvimexUpdateAvailable(ZalvimexUpdateDTO update)
        {
            try
            {
                if (IsConnected)
                {
                    await HubProxy!.ZalvimexUpdateAvailable(update);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, ex.Message);
            }
        }

        /// <summary>
        /// Takes no arguments; as with the other calls, nothing is sent while disconnected.
        /// </summary>
        public async Task ZalvimexNoUpdateAvailable()
        {
            try
            {
                if (IsConnected)
                {
                    await HubProxy!.ZalvimexNoUpdateAvailable();
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, ex.Message);
            }
        }

        /// <summary>
        /// userId is forwarded unchecked; a null or empty value is passed on as it is.
        /// </summary>
        public async Task UpdateZalvimex(string userId)
        {
            try
            {
                if (IsConnected)
                {
                    await HubProxy!.UpdateZalvimex(userId);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, ex.Message);
            }
        }

        /// <summary>
        /// Sends the eject request for the given device on behalf of userId.
        /// </summary>
        public async Task EjectDevice(string userId, DeviceDTO device)
        {
            try
            {
                if (IsConnected)
                {
                    await HubProxy!.EjectDevice(userId, device);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, ex.Message);
            }
        }
    }
}
