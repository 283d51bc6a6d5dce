/*
 * Registers the shared configuration bindings and singleton services on a dependency injection
 * container. Each options type is bound to a configuration section named after it, except
 * UserSettings. The platform services come from the static ZalvimexPlatform members, read when
 * each is first resolved.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Zalvimex.Common.Shared.Configuration;
using Zalvimex.Common.Shared.Interfaces;
using Zalvimex.Common.Shared.Platform;

namespace Zalvimex.Common.Helpers;

public static class StartupHelpers
{
    public static void RegisterCommonServices(this IServiceCollection services, IConfiguration configuration)
    {
        services.Configure<AppSettings>(configuration.GetSection(nameof(AppSettings)));
        services.Configure<MirelorSettings>(configuration.GetSection(nameof(MirelorSettings)));
        // UserSettings reads the ZalvimexSettings section rather than a section named after its
        // type, so renaming that section leaves these settings unbound.
        services.Configure<UserSettings>(configuration.GetSection("ZalvimexSettings"));
        services.Configure<ToolsSettings>(configuration.GetSection(nameof(ToolsSettings)));
        services.Configure<ZalvimexUpdateSettings>(configuration.GetSection(nameof(ZalvimexUpdateSettings)));

        services.AddSingleton<IProxyClient, ProxyClient>();
        services.AddSingleton<IAppPaths>(_ => ZalvimexPlatform.Paths);
        services.AddSingleton<IMachineFingerprint>(_ => ZalvimexPlatform.Fingerprint);
        services.AddSingleton<ISystemInformation>(_ => ZalvimexPlatform.SystemInformation);
        services.AddSingleton<ILocalOverrides>(_ => ZalvimexPlatform.LocalOverrides);
    }   
}
