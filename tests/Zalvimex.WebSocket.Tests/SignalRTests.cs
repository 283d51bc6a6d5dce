using System.Buffers.Text;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using TypedSignalR.Client;
using WebSocketAPI.Client.Shared.Interfaces;
using WebSocketAPI.Client.Shared.Interfaces.Clients;
using WebSocketAPI.Common.Interfaces.Hubs;
using WebSocketAPI.Common.Interfaces.Receivers;
using WebSocketAPI.Common.Models.DTOs;
using WebSocketAPI.Common.Models.DTOs.Zalvimex;
using WebSocketAPI.Common.Models.Enums;
using Zalvimex.Authentication.Shared.Interfaces;
using Zalvimex.Business.Shared.Interfaces;
using Zalvimex.Tests.Shared;
using Zalvimex.WebSocket.SignalR.Helpers;

namespace Zalvimex.WebSocket.Tests;

/// <summary>The two hub clients and the receivers as App.BuildHost registers them, against the stand-in hubs.</summary>
public sealed class SignalRTests : IAsyncLifetime
{
    private readonly StandInServer _server = new();
    private readonly RecordingBusiness _business = new();
    private string _token = null!;
    private ServiceProvider _services = null!;

    private IDevicesClient Devices => _services.GetRequiredService<IDevicesClient>();
    private IZalvimexClient Zalvimex => _services.GetRequiredService<IZalvimexClient>();

    public async Task InitializeAsync()
    {
        _token = await SignInAsync();
        var services = new ServiceCollection();
        services.AddLogging();
        services.AddSingleton<ITokensManager>(new SessionTokens(_token));
        services.AddSingleton<IDevicesBusiness>(_business);
        services.AddSingleton<IUpdatesBusiness>(_business);
        services.AddSingleton<IZalvimexBusiness>(_business);
        services.RegisterSignalRServices(new ConfigurationBuilder().AddInMemoryCollection(_server.Configuration).Build());
        // Scope validation on, as in a Development host: the singleton view models resolve the clients from the root.
        _services = services.BuildServiceProvider(new ServiceProviderOptions { ValidateScopes = true, ValidateOnBuild = true });
    }

    public async Task DisposeAsync()
    {
        await _services.DisposeAsync();
        _server.Dispose();
    }

    /// <summary>The code flow with PKCE against the stand-in server, as the browser and the loopback listener complete it.</summary>
    private async Task<string> SignInAsync()
    {
        const string redirectUri = "http://127.0.0.1:1/login_callback";
        var verifier = Base64Url.EncodeToString(RandomNumberGenerator.GetBytes(32));
        var challenge = Base64Url.EncodeToString(SHA256.HashData(Encoding.ASCII.GetBytes(verifier)));
        using var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
        var authorize = await http.GetAsync($"{_server.Authority}/authorize?client_id={_server.ClientId}&response_type=code&scope=openid" +
            $"&redirect_uri={Uri.EscapeDataString(redirectUri)}&code_challenge={challenge}&code_challenge_method=S256&state=s");
        var code = System.Web.HttpUtility.ParseQueryString(authorize.Headers.Location!.Query)["code"]!;
        var token = await http.PostAsync($"{_server.Authority}/token", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["grant_type"] = "authorization_code", ["code"] = code, ["code_verifier"] = verifier, ["client_id"] = _server.ClientId, ["redirect_uri"] = redirectUri,
        }));
        return JsonNode.Parse(await token.Content.ReadAsStringAsync())!["access_token"]!.GetValue<string>();
    }

    private static Task Raised<TReceiver>(IWebSocketClient<TReceiver> client, bool opened)
    {
        var raised = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        EventHandler handler = (_, _) => raised.TrySetResult();
        if (opened) client.OnConnectionOpened += handler; else client.OnConnectionClosed += handler;
        return raised.Task.WaitAsync(TimeSpan.FromSeconds(30));
    }

    /// <summary>As MainWindowViewModel does: the receiver registered at start, the client started on login.</summary>
    private async Task ConnectAsync<TReceiver>(IWebSocketClient<TReceiver> client) where TReceiver : notnull
    {
        var opened = Raised(client, true);
        client.RegisterReceiver(_services.GetRequiredService<TReceiver>());
        await client.StartAsync(null);
        await opened;
    }

    private async Task<JsonNode> HubStateAsync() =>
        JsonNode.Parse(await _server.OperatorAsync(HttpMethod.Get, "/operator/state"))!["hubs"]![_server.User]!;

    [Fact]
    public async Task DesktopReportsReachTheHub()
    {
        await ConnectAsync(Devices);
        await ConnectAsync(Zalvimex);
        var device = new DeviceDTO { SerialNumber = "DS01000000000001" };

        await Devices.DeviceConnected(device, DeviceConnectionModes.Zalvimex);
        await Devices.DeviceTaskStared(device, new DeviceTaskDTO { Name = "Synchronization" });
        await Devices.DeviceTaskProgressChanged(device, new DeviceTaskDTO { Name = "Synchronization", Percent = 40 });
        await Devices.DeviceUpdatesAvailable(device, [new DeviceUpdateDTO { MediaLink = "/media/u.zip", Name = "DS01/AS01", Version = "2.1" }]);
        await Zalvimex.ZalvimexUpdateAvailable(new ZalvimexUpdateDTO { Version = "3.0.0" });

        var state = await HubStateAsync();
        var reported = state["devices"]!["DS01000000000001"]!;
        Assert.Equal(40, reported["task"]!["percent"]!.GetValue<int>());
        Assert.Equal("2.1", reported["updates"]![0]!["version"]!.GetValue<string>());
        Assert.Equal(["Started", "ProgressChanged"], state["tasks"]!.AsArray().Select(task => task!["event"]!.GetValue<string>()));
        Assert.Equal("3.0.0", state["zalvimexUpdateAvailable"]!.GetValue<string>());
    }

    [Theory]
    [InlineData("devices/OnGetConnectedDevices", "[]", "SendConnectedDevicesAsync")]
    [InlineData("devices/OnUpdateDevice", """[{"serialNumber":"SN1"}]""", "UpdateDeviceBySnAsync SN1")]
    [InlineData("devices/OnSpecificUpdateDevice", """[{"serialNumber":"SN1"},{"mediaLink":"/media/u.zip","name":"DS01/AS01","version":"2.1","hash":"AB"}]""", "UpdateDeviceBySnAsync SN1 /media/u.zip DS01/AS01 2.1 AB")]
    [InlineData("devices/OnChangeSerialNumber", """[{"serialNumber":"SN1"},"SN2"]""", "ChangeSerialNumberAsync SN1 SN2")]
    [InlineData("devices/OnRawModbusCommandReceived", """[{"serialNumber":"SN1"},{"rawCommand":"01030000","timeoutMs":900}]""", "ExecuteRawModbusCommandAsync SN1 01030000")]
    [InlineData("devices/OnRestartInBootMode", """[{"serialNumber":"SN1"},{"timeoutMs":500}]""", "RestartInBootModeAsync SN1 500")]
    [InlineData("devices/OnRestartInApplicationMode", """[{"serialNumber":"SN1"},{"timeoutMs":700}]""", "RestartInApplicationModeAsync SN1 700")]
    [InlineData("zalvimex/OnEjectDevice", """[{"serialNumber":"SN1"}]""", "EjectDeviceAsync SN1")]
    [InlineData("zalvimex/OnUpdateZalvimex", "[]", "UpdateZalvimex")]
    public async Task OperatorCommandsReachTheBusiness(string route, string arguments, string call)
    {
        await ConnectAsync(Devices);
        await ConnectAsync(Zalvimex);

        await _server.OperatorAsync(HttpMethod.Post, "/operator/" + route, arguments);

        Assert.Equal(call, _business.Next());
    }

    [Fact]
    public async Task ReconnectsAndJoinsTheGroupAgainAfterTheServerRestarts()
    {
        await ConnectAsync(Devices);
        var closed = Raised(Devices, false);
        _server.Stop();
        await closed;

        var opened = Raised(Devices, true);
        _server.Start();
        await opened;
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
        var connections = 1;
        for (var i = 0; i < 50 && connections != 0; i++, await Task.Delay(100))
            connections = (await HubStateAsync())["devicesConnections"]!.GetValue<int>();
        Assert.Equal(0, connections);

        await ConnectAsync(Devices);
        await _server.OperatorAsync(HttpMethod.Post, "/operator/devices/OnGetConnectedDevices", "[]");
        Assert.Equal("SendConnectedDevicesAsync", _business.Next());
    }

    /// <summary>Records each receiver call by name.</summary>
    public class Recorder : DispatchProxy
    {
        public readonly List<string> Calls = [];

        protected override object? Invoke(MethodInfo? targetMethod, object?[]? args)
        {
            lock (Calls) Calls.Add(targetMethod!.Name);
            return Task.CompletedTask;
        }
    }

    [Fact]
    public async Task ProxyAndReceiverCoverInheritedMethodsUntilDisposed()
    {
        await using var connection = new HubConnectionBuilder()
            .WithUrl(_server.DevicesHubUrl, options => options.AccessTokenProvider = () => Task.FromResult<string?>(_token)).Build();
        var receiver = DispatchProxy.Create<IDevicesReceiver, Recorder>();
        var recorder = (Recorder)(object)receiver;
        var subscription = connection.Register(receiver);
        await connection.StartAsync();
        await connection.CreateHubProxy<IDevicesHub>().JoinGroup();

        var received = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        connection.On("OnJoinGroup", (string _) => received.TrySetResult());
        await _server.OperatorAsync(HttpMethod.Post, "/operator/devices/OnJoinGroup", """["tester"]""");
        await received.Task.WaitAsync(TimeSpan.FromSeconds(15));
        Assert.Equal(["OnJoinGroup"], recorder.Calls);

        subscription.Dispose();
        received = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        await _server.OperatorAsync(HttpMethod.Post, "/operator/devices/OnJoinGroup", """["tester"]""");
        await received.Task.WaitAsync(TimeSpan.FromSeconds(15));
        Assert.Single(recorder.Calls);
    }
}
