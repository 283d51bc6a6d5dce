/*
 * Contract for a token session covering login, automatic login, logout and access-token retrieval,
 * with synchronous state checks and events raised when login or logout completes.
 */
using Zalvimex.Authentication.Shared.Models.Events;

namespace Zalvimex.Authentication.Shared.Interfaces;

public interface ITokensManager
{
    event EventHandler<LoginEventArgs>? OnLoginCompleted;
    event EventHandler<LogoutEventArgs>? OnLogoutCompleted;
    bool IsAuthenticated();

    bool HasSession();

    Task TryAutoLoginAsync();

    Task<bool> LoginAsync();

    Task<bool> LogoutAsync();

    Task<string?> GetAccessTokenAsync();

    string? GetCurrentAccessToken();
}
