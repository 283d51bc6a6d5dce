/*
 * Registers the authentication settings and three singletons, so the whole app shares one
 * TokensManager and its token state.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Zalvimex.Authentication.Configuration;
using Zalvimex.Authentication.Managers;
using Zalvimex.Authentication.Services;
using Zalvimex.Authentication.Shared.Interfaces;

namespace Zalvimex.Authentication.Helpers
{
    public static class StartupHelpers
    {


        

        #region Public Methods
        /// <summary>
        /// Binds AuthenticationSettings from the 'AuthenticationSettings' section; the constructors
        /// of these singletons also need IAuthorizationChannel, IRefreshTokenStore, IProxyClient
        /// and logging from the container, and this method does not register them.
        /// </summary>
        public static void RegisterAuthenticationServices(this IServiceCollection services, IConfiguration configuration)
        {
            services.Configure<AuthenticationSettings>(configuration.GetSection("AuthenticationSettings"));

            services.AddSingleton<IAuthenticationService, AuthenticationService>();

            services.AddSingleton<ITokensManager, TokensManager>();

            services.AddSingleton<IUsersManager, UsersManager>();

        }
        #endregion
    }
}
