/*
 * Contract for interactive sign-in: a channel starts a session that supplies the redirect URI,
 * opens the browser at the authorize URL, returns the callback, then is told the outcome and
 * ended.
 */
using Duende.IdentityModel.OidcClient.Browser;
using System.Threading;
using System.Threading.Tasks;

namespace Zalvimex.Authentication.Channels;

public interface IAuthorizationChannel
{
    IBrowser LogoutBrowser { get; }
    
    public string PostLogoutRedirectUri { get; }
    Task<IAuthorizationSession> StartAsync(CancellationToken cancellationToken = default);
}

public interface IAuthorizationSession
{
    string RedirectUri { get; }
    
    string ExpectedState { get; set; }
    void OpenBrowser(string url);
    Task<string> WaitForCallbackAsync(CancellationToken cancellationToken = default);

    void CompleteLogin(string error);
    
    ValueTask EndAsync(bool browserOpened);
}
