/*
 * Contract for logging in and out, where login hands the received Tokens to a caller-supplied
 * handler and may start from a refresh token.
 */
using Zalvimex.Authentication.Shared.Models;

namespace Zalvimex.Authentication.Shared.Interfaces;

public interface IAuthenticationService
{
    Task<bool> LogoutAsync(string refreshToken, string idToken);
    Task<bool> LoginAsync(Func<Tokens, bool> responseHandler, string? refreshToken = null);
}
