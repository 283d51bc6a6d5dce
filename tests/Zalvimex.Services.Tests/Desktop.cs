using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Zalvimex.Authentication;
using Zalvimex.Authentication.Helpers;
using Zalvimex.Authentication.Shared.Interfaces;
using Zalvimex.Common.Helpers;
using Zalvimex.Platform.Windows;
using Zalvimex.Services.Helpers;
using Zalvimex.Tests.Shared;

// The token store (registry stand-in file), log4net and PATH are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Zalvimex.Services.Tests;

/// <summary>
/// The desktop's services as App.BuildHost and Program.RegisterPlatformServices join them, pointed
/// at a stand-in server; each instance keeps its own registry file (the refresh token store).
/// </summary>
internal static class Desktop
{
    // The browser stand-in (stubs/bin/xdg-open) is what opens the sign-in page.
    static Desktop() => Environment.SetEnvironmentVariable("PATH", Path.Combine(StandInServer.RepositoryRoot, "stubs", "bin") + ":" + Environment.GetEnvironmentVariable("PATH"));

    public static ServiceProvider Start(StandInServer server, Action<IServiceCollection>? platform = null)
    {
        IConfiguration configuration = new ConfigurationBuilder().AddInMemoryCollection(server.Configuration).Build();

        var services = new ServiceCollection();
        services.AddLogging();
        services.RegisterCommonServices(configuration);
        services.RegisterAuthenticationServices(configuration);
        services.RegisterApiServicesServices(configuration);
        services.RegisterLoopbackAuthorizationChannel();
        services.RegisterWindowsPlatform();
        platform?.Invoke(services);
        return services.BuildServiceProvider();
    }

    /// <summary>A fresh machine: no stored refresh token.</summary>
    public static void NewRegistry() =>
        Environment.SetEnvironmentVariable("ZALVIMEX_REGISTRY_FILE", Path.Combine(Path.GetTempPath(), $"zalvimex-registry-{Guid.NewGuid():N}.json"));

    public static async Task<ITokensManager> LoginAsync(this ServiceProvider desktop)
    {
        var tokens = desktop.GetRequiredService<ITokensManager>();
        Assert.True(await tokens.LoginAsync());
        return tokens;
    }
}
