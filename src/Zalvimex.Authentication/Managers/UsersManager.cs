/*
 * Reads the signed-in user's name from the preferred_username claim of the current access token
 * held by ITokensManager.
 */
using Duende.IdentityModel;
using Microsoft.Extensions.Logging;
using Zalvimex.Authentication.Shared.Interfaces;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Threading.Tasks;

namespace Zalvimex.Authentication.Managers
{
    public class UsersManager : IUsersManager
    {

        #region Fields
        private readonly ILogger<UsersManager> _logger;

        private readonly ITokensManager _tokensManager;

        #endregion
        #region Constructor
        public UsersManager(ILogger<UsersManager> logger, ITokensManager tokensManager)
        {
            _logger = logger;

            _tokensManager = tokensManager;

        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Goes through GetAccessTokenAsync, so it may refresh the token and throws
        /// SessionExpiredException without a session; returns null when the token has no
        /// preferred_username claim.
        /// </summary>
        public async Task<string?> GetConnectedUserNameAsync()
        {
            string token = await _tokensManager.GetAccessTokenAsync();

            JwtSecurityToken securityToken = new JwtSecurityToken(token);

            return securityToken.Claims.FirstOrDefault(c => c.Type == JwtClaimTypes.PreferredUserName)?.Value;
        }
        #endregion
    }
}
