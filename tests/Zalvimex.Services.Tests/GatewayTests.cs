using System.Net;
using Microsoft.Extensions.DependencyInjection;
using Zalvimex.Authentication.Shared.Models;
using Zalvimex.Common.Shared.Exceptions;
using Zalvimex.Common.Shared.Interfaces;
using Zalvimex.Common.Shared.Platform;
using Zalvimex.Services.Shared.Interfaces;
using Zalvimex.Services.Shared.Models.Events;
using Zalvimex.Services.Shared.Models.Requests.Compatibility;
using Zalvimex.Tests.Shared;

namespace Zalvimex.Services.Tests;

/// <summary>The gateway client (017) against the stand-in server, signed in as the program is.</summary>
public class GatewayTests
{
    public GatewayTests() => Desktop.NewRegistry();

    [Fact]
    public async Task Routes_need_a_session()
    {
        using var server = new StandInServer();
        using var desktop = Desktop.Start(server);

        // No login has happened, so the call finds no session.
        var result = await desktop.GetRequiredService<IGatewayService>().GetUserConfigurationAsync();

        Assert.False(result.IsSuccess());
        Assert.IsType<SessionExpiredException>(result.ResponseStatus.Exception);
    }

    [Fact]
    public async Task An_unreachable_gateway_is_a_failed_result()
    {
        using var server = new StandInServer();
        using var desktop = Desktop.Start(server);
        // Disposing the server before the call leaves nothing listening at the configured address.
        server.Dispose();

        var result = await desktop.GetRequiredService<IGatewayService>().GetCompatibility(new CompatibilityRequest
        {
            ZalvimexOuid = "", ZalvimexVersion = "", WindowsVersion = "", WindowsType = "", WindowsCaption = "", Architecture = "", OSLanguage = ""
        });

        Assert.False(result.IsSuccess());
        Assert.IsType<HttpRequestException>(result.ResponseStatus.Exception);
        // A failed call carries no data.
        Assert.Null(result.data);
    }

    [Fact]
    public async Task A_gateway_answering_a_web_page_is_a_failed_result()
    {
        // A captive portal: every request gets a 200 HTML page.
        using var portal = new HttpListener();
        using var server = new StandInServer();
        // The server is stopped but its BaseUrl is reused, so the listener takes the very address
        // the desktop is configured with.
        server.Stop();
        portal.Prefixes.Add(server.BaseUrl + "/");
        portal.Start();
        // The listener answers a single request with the page and then serves nothing more.
        _ = Task.Run(async () =>
        {
            var context = await portal.GetContextAsync();
            var page = "<html><body>Sign in to the network</body></html>"u8.ToArray();
            context.Response.ContentType = "text/html";
            await context.Response.OutputStream.WriteAsync(page);
            context.Response.Close();
        });
        using var desktop = Desktop.Start(server);

        var result = await desktop.GetRequiredService<IGatewayService>().GetCompatibility(new CompatibilityRequest
        {
            ZalvimexOuid = "", ZalvimexVersion = "", WindowsVersion = "", WindowsType = "", WindowsCaption = "", Architecture = "", OSLanguage = ""
        });

        Assert.False(result.IsSuccess());
        // The page body is kept in JSONResult, so the failure can be traced to what answered.
        Assert.Contains("Sign in to the network", result.JSONResult);
    }

    [Fact]
    public async Task The_connection_watcher_reports_the_gateway_down_and_back()
    {
        using var server = new StandInServer();
        using var desktop = Desktop.Start(server);
        var states = new List<ConnectionStateEventArgs>();
        var watcher = desktop.GetRequiredService<IMirelorConnectionWatcher>();
        watcher.OnConnectionStateChanged += (_, e) => { lock (states) states.Add(e); };

        // Marked down before the watcher starts, so the first state reported is disconnected.
        await server.OperatorAsync(HttpMethod.Post, "/operator/health?up=false");
        watcher.Start();
        await Until(() => states.Count == 1);
        await server.OperatorAsync(HttpMethod.Post, "/operator/health?up=true");
        await Until(() => states.Count == 2);
        watcher.Stop();

        // Exactly two changes are expected, down then up. The read takes the same lock the handler
        // adds under.
        Assert.Equal([false, true], states.Select(s => s.Connected));
    }

    [Fact]
    public async Task A_proxy_asking_for_credentials_is_reported()
    {
        using var server = new StandInServer();
        using var proxy = new CredentialsProxy();
        string config = Directory.CreateTempSubdirectory().FullName;
        // The override file names the proxy, and the provider gets FileLocalOverrides reading this
        // folder in place of the platform's overrides.
        File.WriteAllText(Path.Combine(config, FileLocalOverrides.FileName), $$"""{"EnforceProxyURL":"{{proxy.Url}}"}""");
        using var desktop = Desktop.Start(server, services => services.AddSingleton<ILocalOverrides>(new FileLocalOverrides(config)));
        ConnectionStateEventArgs? state = null;
        var watcher = desktop.GetRequiredService<IMirelorConnectionWatcher>();
        watcher.OnConnectionStateChanged += (_, e) => state = e;

        var health = await desktop.GetRequiredService<IGatewayService>().GetHealthAsync();
        watcher.Start();
        await Until(() => state != null);
        watcher.Stop();

        // The direct call and the watcher both see the proxy's demand: a 407 status with its
        // exception, and a state that needs a proxy.
        Assert.Equal(HttpStatusCode.ProxyAuthenticationRequired, health.ResponseStatus.ResponseCode);
        Assert.IsType<ProxyAuthenticationRequiredException>(health.ResponseStatus.Exception);
        Assert.True(state!.NeedProxy);
    }

    private static async Task Until(Func<bool> condition)
    {
        // Up to 300 checks, 100 ms apart, before the final assertion.
        for (int i = 0; i < 300 && !condition(); i++)
            await Task.Delay(100);
        Assert.True(condition());
    }
}
