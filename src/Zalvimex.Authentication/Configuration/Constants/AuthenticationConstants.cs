/*
 * Holds the space-separated scope list sent by AuthenticationService, including offline_access,
 * which asks the provider for a refresh token.
 */
namespace Zalvimex.Authentication.Configuration.Constants
{
    public static class AuthenticationConstants
    {
        public const string Scopes = "offline_access profile openid email SerieAPI JobAPI UpdateAPI HeartBeatAPI " +
                                     "ConnectionHistoryAPI LogAPI DesktopAPIGateway GeolocationAPI ConfigurationAPI";
    }
}
