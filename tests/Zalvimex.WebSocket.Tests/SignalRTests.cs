/*
 * Builds the service registrations the program uses for its devices and Zalvimex hub clients and
 * their receivers, with RecordingBusiness in place of the business layer and a new StandInServer
 * for each test. InitializeAsync signs in before each test, so the clients can get tokens.
 * ConnectAsync registers a receiver, starts the client and waits for OnConnectionOpened. Raised
 * turns either connection event into a task limited to 30 seconds. The tests cover sending to the
 * hub, reconnecting after a server restart, stopping and restarting the client, and stopping while
 * the server is down. They read the server's side through HubStateAsync and operator calls.
 */
using System.Text.Json.Nodes;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using WebSocketAPI.Client.Shared.Interfaces;
using WebSocketAPI.Client.Shared.Interfaces.Clients;
using WebSocketAPI.Common.Interfaces.Receivers;
using WebSocketAPI.Common.Models.DTOs.Zalvimex;
using Zalvimex.Authentication;
using Zalvimex.Authentication.Helpers;
using Zalvimex.Authentication.Shared.Interfaces;
using Zalvimex.Business.Shared.Interfaces;
using Zalvimex.Common.Helpers;
using Zalvimex.Platform.Windows;
using Zalvimex.Tests.Shared;
using Zalvimex.WebSocket.SignalR.Helpers;

namespace Zalvimex.WebSocket.Tests;

/// <summary>The two hub clients and the receivers as App.BuildHost registers them, against the stand-in hubs.</summary>
public sealed class SignalRTests : IAsyncLifetime
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own server; it is disposed
    /// after the services.
    /// </summary>
    private readonly StandInServer _server = new();
    /// <summary>
    /// One recorder, registered below as all three business interfaces.
    /// </summary>
    private readonly RecordingBusiness _business = new();
    private ServiceProvider _services = null!;

    private IDevicesClient Devices => _services.GetRequiredService<IDevicesClient>();
    private IZalvimexClient Zalvimex => _services.GetRequiredService<IZalvimexClient>();

    public async Task InitializeAsync()
    {
        // A fresh machine signing in through the browser stand-in (stubs/bin/xdg-open).
        Environment.SetEnvironmentVariable("ZALVIMEX_REGISTRY_FILE", Path.Combine(Path.GetTempPath(), $"zalvimex-registry-{Guid.NewGuid():N}.json"));
        // Uses the Unix PATH separator; stubs/bin is searched first, where the browser launch at
        // sign-in is handled.
        Environment.SetEnvironmentVariable("PATH", Path.Combine(StandInServer.RepositoryRoot, "stubs", "bin") + ":" + Environment.GetEnvironmentVariable("PATH"));
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(_server.Configuration).Build();
        var services = new ServiceCollection();
        services.AddLogging();
        services.RegisterCommonServices(configuration);
        services.RegisterAuthenticationServices(configuration);
        services.RegisterLoopbackAuthorizationChannel();
        services.RegisterWindowsPlatform();
        // Added after the other registrations; when resolving a single service, Microsoft's
        // container uses the last registration for that interface.
        services.AddSingleton<IDevicesBusiness>(_business);
        services.AddSingleton<IUpdatesBusiness>(_business);
        services.AddSingleton<IZalvimexBusiness>(_business);
        services.RegisterSignalRServices(configuration);
        // Scope validation on, as in a Development host: the singleton view models resolve the clients from the root.
        _services = services.BuildServiceProvider(new ServiceProviderOptions { ValidateScopes = true, ValidateOnBuild = true });
        // Sign-in must succeed before any test, because the clients connect with the signed-in
        // session's tokens.
        Assert.True(await _services.GetRequiredService<ITokensManager>().LoginAsync());
    }

    public async Task DisposeAsync()
    {
        // Services go first, so the clients stop before the server they talk to is disposed.
        await _services.DisposeAsync();
        _server.Dispose();
    }

    private static Task Raised<TReceiver>(IWebSocketClient<TReceiver> client, bool opened)
    {
        // RunContinuationsAsynchronously keeps the awaiting test from running inline on the thread
        // that raised the event; TrySetResult ignores any later raise.
        var raised = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        EventHandler handler = (_, _) => raised.TrySetResult();
        if (opened) client.OnConnectionOpened += handler; else client.OnConnectionClosed += handler;
        // Fails with a TimeoutException after 30 seconds instead of hanging.
        return raised.Task.WaitAsync(TimeSpan.FromSeconds(30));
    }

    /// <summary>As MainWindowViewModel does: the receiver registered at start, the client started on login.</summary>
    private async Task ConnectAsync<TReceiver>(IWebSocketClient<TReceiver> client) where TReceiver : notnull
    {
        // Subscribed before StartAsync, so an open that happens during the start is not missed.
        var opened = Raised(client, true);
        client.RegisterReceiver(_services.GetRequiredService<TReceiver>());
        await client.StartAsync(null);
        await opened;
    }

    [Fact]
    public async Task ProgramUpdateAvailabilityIsReportedToTheHub()
    {
        await ConnectAsync(Zalvimex);

        await Zalvimex.ZalvimexUpdateAvailable(new ZalvimexUpdateDTO { Version = "3.0.0" });

        // HubStateAsync returns JSON describing what the hub received; this key holds the reported
        // version.
        Assert.Equal("3.0.0", (await _server.HubStateAsync())["zalvimexUpdateAvailable"]!.GetValue<string>());
    }

    [Fact]
    public async Task ReconnectsAndJoinsTheGroupAgainAfterTheServerRestarts()
    {
        await ConnectAsync(Devices);
        // Subscribed before the server stops, so the close event cannot be missed.
        var closed = Raised(Devices, false);
        _server.Stop();
        await closed;

        var opened = Raised(Devices, true);
        _server.Start();
        await opened;
        // Asks the server to call OnGetConnectedDevices; the receiver reaching
        // SendConnectedDevicesAsync shows the client is connected again and receives the call.
        await _server.OperatorAsync(HttpMethod.Post, "/operator/devices/OnGetConnectedDevices", "[]");

        Assert.Equal("SendConnectedDevicesAsync", _business.Next());
    }

    [Fact]
    public async Task LogoutStopsTheClientAndLoginStartsItAgain()
    {
        await ConnectAsync(Devices);
        var closed = Raised(Devices, false);

        await Devices.StopAsync();
        await closed;
        // Starts at 1 so the loop runs at least once; it polls up to 50 times, 100 ms apart (about
        // 5 s), until the hub counts no devices connection.
        var connections = 1;
        for (var i = 0; i < 50 && connections != 0; i++, await Task.Delay(100))
            connections = (await _server.HubStateAsync())["devicesConnections"]!.GetValue<int>();
        Assert.Equal(0, connections);

        await ConnectAsync(Devices);
        await _server.OperatorAsync(HttpMethod.Post, "/operator/devices/OnGetConnectedDevices", "[]");
        Assert.Equal("SendConnectedDevicesAsync", _business.Next());
    }

    [Fact]
    public async Task LogoutWhileTheServerIsDownStopsTheConnectionAttempts()
    {
        // The server is down first, so StartAsync can only lead to failing attempts.
        _server.Stop();
        var opened = false;
        Devices.OnConnectionOpened += (_, _) => opened = true;
        Devices.RegisterReceiver(_services.GetRequiredService<IDevicesReceiver>());
        await Devices.StartAsync(null);
        // Half a second lets the client make its first failed attempt before it is stopped.
        await Task.Delay(500);

        await Devices.StopAsync();
        _server.Start();
        // Attempts are two seconds apart.
        await Task.Delay(5000);

        // Five seconds with the server back span more than two of the two-second gaps, so no open
        // event means StopAsync ended the attempts.
        Assert.False(opened);
    }
}
