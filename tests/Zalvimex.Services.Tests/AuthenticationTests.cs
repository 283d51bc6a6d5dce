using System.Text.Json.Nodes;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Zalvimex.Authentication.Configuration;
using Zalvimex.Authentication.Shared.Helpers;
using Zalvimex.Authentication.Shared.Interfaces;
using Zalvimex.Authentication.Shared.Models;
using Zalvimex.Authentication.Shared.Models.Events;
using Zalvimex.Tests.Shared;

namespace Zalvimex.Services.Tests;

/// <summary>Sign-in (013 and the 008 loopback channel) through the browser stand-in.</summary>
public class AuthenticationTests
{
    /// <summary>
    /// Runs before each test, pointing the registry file at a new temporary path.
    /// </summary>
    public AuthenticationTests() => Desktop.NewRegistry();

    [Fact]
    public async Task Login_in_the_browser_then_logout_revokes_and_clears()
    {
        using var server = new StandInServer();
        using var desktop = Desktop.Start(server);
        var tokens = desktop.GetRequiredService<ITokensManager>();
        var store = desktop.GetRequiredService<IRefreshTokenStore>();
        LoginEventArgs? login = null;
        LogoutEventArgs? logout = null;
        tokens.OnLoginCompleted += (_, e) => login = e;
        tokens.OnLogoutCompleted += (_, e) => logout = e;

        Assert.True(await tokens.LoginAsync());
        // The user in the login event resolves to the server's user name, and the users manager
        // reports the same name.
        Assert.Equal(server.User, UserHelpers.ExtractUsername(login!.User!));
        Assert.Equal(server.User, await desktop.GetRequiredService<IUsersManager>().GetConnectedUserNameAsync());
        // Kept so that, after logout, the test can check the server revoked this exact token.
        string refreshToken = store.Load()!;
        Assert.NotEmpty(refreshToken);

        Assert.True(await tokens.LogoutAsync());
        Assert.True(logout!.IsSuccess);
        Assert.False(tokens.HasSession());
        Assert.Empty(store.Load()!);
        Assert.True(RefreshGrant(server, refreshToken)["Revoked"]!.GetValue<bool>());
        // Logout must also reach the server as an end_session call.
        await server.ReceivedAsync("oidc.jsonl", "\"end_session\"");
    }

    [Fact]
    public async Task A_refused_sign_in_reports_failure()
    {
        using var server = new StandInServer("tester", "--refuse");
        using var desktop = Desktop.Start(server);
        var tokens = desktop.GetRequiredService<ITokensManager>();
        LoginEventArgs? login = null;
        tokens.OnLoginCompleted += (_, e) => login = e;

        Assert.False(await tokens.LoginAsync());
        Assert.False(login!.IsSuccess);
        Assert.False(tokens.HasSession());
    }

    [Fact]
    public async Task A_sign_in_whose_tokens_name_another_client_keeps_none()
    {
        using var server = new StandInServer();
        using var desktop = Desktop.Start(server);
        var tokens = desktop.GetRequiredService<ITokensManager>();
        // The sign-in client keeps the client id it was built with; the settings now name another.
        desktop.GetRequiredService<IOptionsMonitor<AuthenticationSettings>>().CurrentValue.ClientId = "another-client";

        // With the mismatched client id, no session and no refresh token are kept.
        Assert.False(await tokens.LoginAsync());
        Assert.False(tokens.HasSession());
        Assert.Empty(desktop.GetRequiredService<IRefreshTokenStore>().Load()!);
    }

    [Fact]
    public async Task The_next_start_logs_in_from_the_stored_refresh_token()
    {
        using var server = new StandInServer();
        // The first provider is disposed right after login, leaving only the stored refresh token
        // for the next start.
        using (var first = Desktop.Start(server))
            await first.LoginAsync();

        using var next = Desktop.Start(server);
        var tokens = next.GetRequiredService<ITokensManager>();
        LoginEventArgs? login = null;
        tokens.OnLoginCompleted += (_, e) => login = e;
        await tokens.TryAutoLoginAsync();

        Assert.True(login!.IsSuccess);
        Assert.True(tokens.IsAuthenticated());
        Assert.Equal(server.User, await next.GetRequiredService<IUsersManager>().GetConnectedUserNameAsync());
    }

    [Fact]
    public async Task An_expiring_access_token_is_refreshed_and_the_refresh_token_rotates()
    {
        // Lifetime under the client's 30 s margin: every use of the token refreshes it.
        using var server = new StandInServer("tester", "--access-token-seconds", "20");
        using var desktop = Desktop.Start(server);
        var tokens = await desktop.LoginAsync();
        var store = desktop.GetRequiredService<IRefreshTokenStore>();

        // Both tokens are captured first so they can be compared with what the next call leaves.
        string used = store.Load()!, accessToken = (await tokens.GetAccessTokenAsync())!;

        // With a 20 s lifetime, the second call refreshes again. So the access token differs, the
        // stored refresh token changes, and the server marks the first one used.
        Assert.NotEqual(accessToken, await tokens.GetAccessTokenAsync());
        Assert.NotEqual(used, store.Load());
        Assert.True(RefreshGrant(server, used)["Used"]!.GetValue<bool>());
    }

    [Fact]
    public async Task A_revoked_session_expires_and_logs_out()
    {
        using var server = new StandInServer("tester", "--access-token-seconds", "20");
        using var desktop = Desktop.Start(server);
        var tokens = await desktop.LoginAsync();
        LogoutEventArgs? logout = null;
        tokens.OnLogoutCompleted += (_, e) => logout = e;

        // Revoking on the server makes the next refresh fail.
        await server.OperatorAsync(HttpMethod.Post, "/operator/sessions/revoke");

        // The failure surfaces as SessionExpiredException. The logout event flags the session as
        // expired, and both the session and the stored token are cleared.
        await Assert.ThrowsAsync<SessionExpiredException>(tokens.GetAccessTokenAsync);
        Assert.True(logout!.SessionExpired);
        Assert.False(tokens.HasSession());
        Assert.Empty(desktop.GetRequiredService<IRefreshTokenStore>().Load()!);
    }

    /// <summary>
    /// Looks up the entry keyed by the refresh token itself. For a token the file lacks, the
    /// caller's lookup of Used or Revoked fails.
    /// </summary>
    private static JsonNode RefreshGrant(StandInServer server, string refreshToken) =>
        JsonNode.Parse(File.ReadAllText(Path.Combine(server.DataDirectory, "oidc", "refresh-tokens.json")))![refreshToken]!;
}
