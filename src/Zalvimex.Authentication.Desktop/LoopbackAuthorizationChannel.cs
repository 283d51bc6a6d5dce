using Duende.IdentityModel.OidcClient.Browser;
using Zalvimex.Authentication.Channels;

namespace Zalvimex.Authentication;

/// <summary>
/// The desktop's loopback redirect channel as a per-call <see cref="IAuthorizationChannel"/>.
/// Each <see cref="StartAsync"/> spins up its own kestrel listener, so concurrent authorization
/// requests each bind their own ephemeral loopback port instead of racing on one.
/// <see cref="LogoutBrowser"/> stays a single shared instance.
/// </summary>
public class LoopbackAuthorizationChannel : IAuthorizationChannel
{
    public IBrowser LogoutBrowser { get; } = new SystemBrowser();

    /// <summary>There is no post-logout redirect over loopback.</summary>
    public string PostLogoutRedirectUri => null;

    /// <summary>
    /// Every call owns a fresh listener and port; nothing here is shared between sessions except
    /// the logout browser.
    /// </summary>
    public async Task<IAuthorizationSession> StartAsync(CancellationToken cancellationToken = default)
    {
        // dispose the fresh listener if the kestrel host fails to start, so a failed
        // session open doesn't leak a bound-but-orphaned loopback port.
        var listener = new LoopbackHttpListener();
        try
        {
            await listener.StartAsync(cancellationToken);
        }
        catch
        {
            // Disposal is safe on a half-started listener because DisposeAsync returns early while
            // no host is set.
            await listener.DisposeAsync();
            throw;
        }

        return new Session(listener);
    }

    /// <summary>
    /// Thin adapter: all state lives in the listener, which the session owns until EndAsync.
    /// </summary>
    private sealed class Session(LoopbackHttpListener listener) : IAuthorizationSession
    {
        public string RedirectUri => listener.RedirectUri;

        public string ExpectedState
        {
            get => listener.ExpectedState;
            set => listener.ExpectedState = value;
        }

        public void OpenBrowser(string url) => SystemBrowser.OpenBrowser(url);

        public Task<string> WaitForCallbackAsync(CancellationToken cancellationToken = default) =>
            listener.WaitForCallbackAsync(cancellationToken);

        public void CompleteLogin(string error) => listener.CompleteLogin(error);

        public async ValueTask EndAsync(bool browserOpened)
        {
            // Without an opened browser no tab can call back, so the port is released at once.
            if (browserOpened)
            {
                // the user now reads the local page and may keep the tab for another attempt: answer
                // later requests with "expired", then release the port.
                listener.ExpireAndDisposeAfter(LoopbackHttpListener.ExpiredGracePeriod);
            }
            else
            {
                await listener.DisposeAsync();
            }
        }
    }
}
