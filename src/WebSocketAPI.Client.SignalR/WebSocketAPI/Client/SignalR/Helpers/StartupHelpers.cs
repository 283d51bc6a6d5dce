/*
 * Registers the SignalR client services in the service collection. Call AddSignalRClientServices
 * first, because both client constructors need the bound settings and an ITokenProvider. Each
 * Register call adds a receiver and its client. The clients do not take the receiver in their
 * constructors; it reaches a client only through RegisterReceiver.
 */
using Microsoft.Extensions.DependencyInjection;
using WebSocketAPI.Client.Shared.Interfaces;
using WebSocketAPI.Client.Shared.Interfaces.Clients;
using WebSocketAPI.Common.Interfaces.Receivers;
using WebSocketAPI.Client.SignalR.Clients;
using WebSocketAPI.Client.SignalR.Configuration;
using Microsoft.Extensions.Configuration;

namespace WebSocketAPI.Client.SignalR.Helpers
{
    /// <summary>
    /// Extension methods that wire the SignalR hub clients into dependency injection; all
    /// registrations are singletons, as the view models and businesses that share them are.
    /// </summary>
    public static class StartupHelpers
    {
        public static void AddSignalRClientServices<TTokenProvider>(this IServiceCollection services, IConfiguration configuration)
            where TTokenProvider : class, ITokenProvider
        {
            // Binds the section keys DevicesHubUrl and ZalvimexHubUrl; a missing key leaves that
            // URL null.
            services.Configure<SignalRSettings>(configuration.GetSection("SignalRSettings"));

            services.AddSingleton<ITokenProvider, TTokenProvider>();
        }

        public static void RegisterDevicesSignalRClient<TReceiver>(this IServiceCollection services)
            where TReceiver : class, IDevicesReceiver
        {
            services.AddSingleton<IDevicesReceiver, TReceiver>();
            // A single shared client means a single hub connection for every consumer.
            services.AddSingleton<IDevicesClient, DevicesSignalRClient>();
        }

        public static void RegisterZalvimexSignalRClient<TReceiver>(this IServiceCollection services)
            where TReceiver : class, IZalvimexReceiver
        {
            services.AddSingleton<IZalvimexReceiver, TReceiver>();
            services.AddSingleton<IZalvimexClient, ZalvimexSignalRClient>();
        }
    }
}
