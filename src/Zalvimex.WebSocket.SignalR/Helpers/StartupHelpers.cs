using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Zalvimex.WebSocket.SignalR.Receivers;

namespace Zalvimex.WebSocket.SignalR.Helpers
{
    public static class StartupHelpers
    {
        /// <summary>
        /// Client services and the token provider must be registered before the receivers that use
        /// the hub connection.
        /// </summary>
        public static void RegisterSignalRServices(this IServiceCollection services, IConfiguration configuration)
        {
            // TokenProvider supplies the session access token used to sign in to the hub.
            global::WebSocketAPI.Client.SignalR.Helpers.StartupHelpers.AddSignalRClientServices<TokenProvider>(services, configuration);

            global::WebSocketAPI.Client.SignalR.Helpers.StartupHelpers.RegisterDevicesSignalRClient<DevicesReceiver>(services);
            global::WebSocketAPI.Client.SignalR.Helpers.StartupHelpers.RegisterZalvimexSignalRClient<ZalvimexReceiver>(services);
        }
    }
}
