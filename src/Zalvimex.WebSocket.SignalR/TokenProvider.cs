/*
 * Supplies the hub access token from the token manager, and returns an empty string without
 * requesting a token when there is no session.
 */
using Zalvimex.Authentication.Shared.Interfaces;
using WebSocketAPI.Client.Shared.Interfaces;

namespace Zalvimex.WebSocket.SignalR
{
    public class TokenProvider(ITokensManager tokensManager) : ITokenProvider
    {
        private readonly ITokensManager _tokensManager = tokensManager;

        public async Task<string> GetTokenAsync()
        {
            if (_tokensManager.HasSession())
            {
                return await _tokensManager.GetAccessTokenAsync();
            }
            else
            {
                return string.Empty;
            }
        }
    }
}
