/*
 * Registers the business layer in the dependency injection container. The two managers are
 * singletons, so every resolution from the container gets the same instance, along with its device
 * list and event subscribers. Every business class is transient and is built afresh on each
 * resolution. Only the updates business needs a custom factory.
 */
using Microsoft.Extensions.DependencyInjection;
using Zalvimex.Business.Businesses;
using Zalvimex.Business.Managers;
using Zalvimex.Business.Shared.Interfaces;
using System;

namespace Zalvimex.Business.Helpers
{
    public static class StartupHelpers
    {
        public static void RegisterBusinessServices(this IServiceCollection services, Func<IServiceProvider, string> zalvimexVersionFunc)
        {
            services.AddSingleton<IDevicesManager, DevicesManager>();
            services.AddSingleton<IZalvimexManager, ZalvimexManager>();

            services.AddTransient<IZalvimexBusiness, ZalvimexBusiness>();
            services.AddTransient<IDevicesBusiness, DevicesBusiness>();
            services.AddTransient<IJobsBusiness, JobsBusiness>();
            services.AddTransient<IGraphsBusiness, GraphsBusiness>();
            services.AddTransient<IHeartbeatsBusiness, HeartbeatsBusiness>();
            services.AddTransient<IGeolocationsBusiness, GeolocationsBusiness>();
            // The factory runs on each resolution and asks the caller's delegate for the version
            // string. ActivatorUtilities then fills the remaining UpdatesBusiness constructor
            // parameters from the container and passes the string as an explicit argument, which
            // plain type registration cannot do.
            services.AddTransient<IUpdatesBusiness, UpdatesBusiness>((sp) =>
            {
                var zalvimexVersion = zalvimexVersionFunc.Invoke(sp);
                return ActivatorUtilities.CreateInstance<UpdatesBusiness>(sp, zalvimexVersion);
            });
            services.AddTransient<IConfigurationsBusiness, ConfigurationsBusiness>();
        }
    }
}
