/*
 * Extends IServiceCollection with one call that sets up the SignalR client side: first the shared
 * client services, with TokenProvider as the token source, then two hub clients, each bound to a
 * receiver class.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using WebSocketAPI.Client.SignalR.Helpers;
using Zalvimex.WebSocket.SignalR.Receivers;

namespace Zalvimex.WebSocket.SignalR.Helpers
{
    public static class StartupHelpers
    {
        public static void RegisterSignalRServices(this IServiceCollection services, IConfiguration configuration)
        {
            // TokenProvider supplies the session access token used to sign in to the hub.
            services.AddSignalRClientServices<TokenProvider>(configuration);

            services.RegisterDevicesSignalRClient<DevicesReceiver>();
            services.RegisterZalvimexSignalRClient<ZalvimexReceiver>();
        }
    }
}
