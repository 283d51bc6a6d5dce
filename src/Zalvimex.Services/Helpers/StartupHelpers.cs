/*
 * Binds the ServicesSettings configuration section and registers the gateway client as transient,
 * only if no IGatewayService is already registered, plus one shared connection watcher for the
 * application's lifetime.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Zalvimex.Services.Services;
using Zalvimex.Services.Shared.Configuration;
using Zalvimex.Services.Shared.Interfaces;

namespace Zalvimex.Services.Helpers;

public static class StartupHelpers
{
    public static void RegisterApiServicesServices(this IServiceCollection services, IConfiguration configuration)
    {
        services.Configure<ServicesSettings>(configuration.GetSection("ServicesSettings"));
        // TryAdd keeps any IGatewayService registered before this call, so a test or host can
        // substitute its own implementation.
        services.TryAddTransient<IGatewayService, GatewayService>();
        services.AddSingleton<IMirelorConnectionWatcher, MirelorConnectionWatcher>();
    }
}
