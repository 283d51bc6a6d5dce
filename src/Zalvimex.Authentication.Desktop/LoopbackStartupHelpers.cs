using Microsoft.Extensions.DependencyInjection;
using Zalvimex.Authentication.Channels;

namespace Zalvimex.Authentication;

/// <summary>
/// The desktop's loopback channel registration.
/// </summary>
public static class LoopbackStartupHelpers
{
    /// <summary>Registers loopback as the authorization channel, one shared instance.</summary>
    public static void RegisterLoopbackAuthorizationChannel(this IServiceCollection services) =>
        services.AddSingleton<IAuthorizationChannel, LoopbackAuthorizationChannel>();
}
