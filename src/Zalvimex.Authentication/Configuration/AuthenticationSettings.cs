/*
 * Holds the OIDC authority and client id, bound from the AuthenticationSettings configuration
 * section.
 */
namespace Zalvimex.Authentication.Configuration
{
    public class AuthenticationSettings
    {
        #region Properties

        public string Authority { get; set; } =string.Empty;

        public string ClientId { get; set; } = string.Empty;

        #endregion
    }
}
