using System.Text.Json.Nodes;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using WebSocketAPI.Client.Shared.Interfaces;
using WebSocketAPI.Client.Shared.Interfaces.Clients;
using WebSocketAPI.Common.Interfaces.Receivers;
using WebSocketAPI.Common.Models.DTOs;
using WebSocketAPI.Common.Models.Enums;
using Zalvimex.Authentication;
using Zalvimex.Authentication.Helpers;
using Zalvimex.Authentication.Shared.Interfaces;
using Zalvimex.Business.Businesses;
using Zalvimex.Business.Helpers;
using Zalvimex.Business.Shared.Interfaces;
using Zalvimex.Common.Helpers;
using Zalvimex.Common.Shared.Platform;
using Zalvimex.Modbus.Helpers;
using Zalvimex.Modbus.Serial;
using Zalvimex.Modbus.Shared.Interfaces;
using Zalvimex.Modbus.Shared.Interfaces.Serial;
using Zalvimex.Modbus.Shared.Models.Enums;
using Zalvimex.Modbus.Shared.Models.Events;
using Zalvimex.Platform.Windows;
using Zalvimex.Services.Helpers;
using Zalvimex.Tests.Shared;
using Zalvimex.WebSocket.SignalR.Helpers;

// Environment variables, the platform paths and the simulated ports are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Zalvimex.Business.Tests;

[CollectionDefinition(nameof(Desktop))]
public sealed class DesktopCollection : ICollectionFixture<Desktop>;

/// <summary>
/// The desktop as App.BuildHost and Program.RegisterPlatformServices join it, signed in to a
/// stand-in server with both hubs started, following plugged devices as ConnectedDevicesViewModel
/// does: identify, report, make ready, then the follow-up chain after each task.
/// </summary>
public sealed class Desktop : IAsyncLifetime
{
    private readonly List<(string SerialNumber, BackgroundTaskType Type, string? Error, string? Success, bool Continued)> _tasks = [];

    private readonly string _root = Directory.CreateTempSubdirectory("zalvimex-business").FullName;
    public StandInServer Server { get; } = new();
    public ServiceProvider Services { get; private set; } = null!;
    public T Get<T>() where T : notnull => Services.GetRequiredService<T>();

    public async Task InitializeAsync()
    {
        Environment.SetEnvironmentVariable("PATH", Path.Combine(StandInServer.RepositoryRoot, "stubs", "bin") + ":" + Environment.GetEnvironmentVariable("PATH"));
        Environment.SetEnvironmentVariable("ZALVIMEX_BROWSER_LOG", Path.Combine(_root, "browser.log"));
        Environment.SetEnvironmentVariable("ZALVIMEX_REGISTRY_FILE", Path.Combine(_root, "registry.json"));
        Environment.SetEnvironmentVariable("ZALVIMEX_TOASTS_FILE", Path.Combine(_root, "toasts.jsonl"));
        Environment.SetEnvironmentVariable("ZALVIMEX_SIMULATED_PORTS", Directory.CreateDirectory(Path.Combine(_root, "ports")).FullName);
        Environment.SetEnvironmentVariable("ZALVIMEX_GEOPOSITION", "48.8566,2.3522");
        ZalvimexPlatform.Paths = new DefaultAppPaths(Path.Combine(_root, "data"), Path.Combine(_root, "config"));

        IConfiguration configuration = new ConfigurationBuilder()
            .SetBasePath(ZalvimexPlatform.Paths.ConfigDirectory)
            .AddInMemoryCollection(Server.Configuration)
            .AddJsonFile(ConfigurationsBusiness.UserConfigurationFile, optional: true, reloadOnChange: true)
            .Build();
        var services = new ServiceCollection();
        services.AddLogging();
        services.RegisterCommonServices(configuration);
        services.RegisterAuthenticationServices(configuration);
        services.RegisterModbusServices();
        services.RegisterApiServicesServices(configuration);
        services.RegisterBusinessServices(_ => "1.0.0");
        services.RegisterSignalRServices(configuration);
        services.AddLocalization(options => options.ResourcesPath = "Cultures");
        services.RegisterLoopbackAuthorizationChannel();
        services.AddSingleton<ISerialLinkFactory, SystemSerialLinkFactory>();
        services.RegisterWindowsPlatform();
        Services = services.BuildServiceProvider();

        FollowDevices();
        // MainWindowViewModel: receivers at start; configuration, then the hubs on login.
        Get<IDevicesClient>().RegisterReceiver(Get<IDevicesReceiver>());
        Get<IZalvimexClient>().RegisterReceiver(Get<IZalvimexReceiver>());
        Assert.True(await Get<ITokensManager>().LoginAsync());
        await Get<IConfigurationsBusiness>().LoadUserConfigurationAsync();
        await StartAsync(Get<IDevicesClient>());
        await StartAsync(Get<IZalvimexClient>());
        // ConnectedDevicesViewModel.OnLoginCompleted
        Get<IDevicesDiscoverService>().StartDiscover();
    }

    private static async Task StartAsync<TReceiver>(IWebSocketClient<TReceiver> client)
    {
        var opened = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        client.OnConnectionOpened += (_, _) => opened.TrySetResult();
        await client.StartAsync(null);
        await opened.Task.WaitAsync(TimeSpan.FromSeconds(30));
    }

    /// <summary>What ConnectedDevicesViewModel does on each port and device event.</summary>
    private void FollowDevices()
    {
        var manager = Get<IDevicesManager>();
        var devices = Get<IDevicesBusiness>();
        var discover = Get<IDevicesDiscoverService>();
        discover.OnComPortConnected += async (_, e) => await devices.IdentifyDeviceAsync(e.comPort);
        discover.OnComPortDisconnected += async (_, e) =>
        {
            if (manager.GetDeviceByProtocolId(e.comPort)?.IsBackgroundTaskRunning() != true)
                await devices.RemoveDeviceByProtocolIdAsync(e.comPort);
        };
        manager.OnDeviceIdentificationCompleted += async (_, e) =>
        {
            // A device coming back during its own task (boot or application jump) is left to it.
            if (!e.IsSuccess || manager.GetDeviceBySerialNumber(e.SerialNumber!).IsBackgroundTaskRunning())
                return;
            await Get<IDevicesClient>().DeviceConnected(new DeviceDTO { SerialNumber = e.SerialNumber }, DeviceConnectionModes.Zalvimex);
            await devices.CheckDeviceReadyAsync(e.SerialNumber!);
        };
        manager.OnBackgroundTaskCompleted += async (_, e) =>
        {
            lock (_tasks) _tasks.Add((e.SerialNumber, e.BackgroundTaskType, e.Error, e.SuccessMessage, false));
            await ContinueAfterBackgroundTaskAsync(e);
            lock (_tasks) _tasks.Add((e.SerialNumber, e.BackgroundTaskType, e.Error, e.SuccessMessage, true));
        };
    }

    /// <summary>ConnectedDevicesViewModel.ContinueAfterBackgroundTaskAsync, the follow-up chain.</summary>
    private async Task ContinueAfterBackgroundTaskAsync(BackgroundTaskProgressDataEventArgs e)
    {
        await Get<IDevicesClient>().DeviceTaskCompleted(new DeviceDTO { SerialNumber = e.SerialNumber }, new DeviceTaskDTO
        {
            Name = e.BackgroundTaskType.ToString(), Percent = e.ProgressPercent, IsSuccess = string.IsNullOrEmpty(e.Error), Error = e.Error, Success = e.SuccessMessage
        });
        var devices = Get<IDevicesBusiness>();
        if (!string.IsNullOrEmpty(e.Error))
        {
            if (!await devices.IsConnected(e.SerialNumber))
                await devices.RemoveDeviceBySerialNumberAsync(e.SerialNumber);
            return;
        }
        switch (e.BackgroundTaskType)
        {
            case BackgroundTaskType.CheckReadyStatus or BackgroundTaskType.UpdateDevice:
                await devices.SynchronizeDeviceAsync(e.SerialNumber);
                break;
            case BackgroundTaskType.SynchronizeDevice:
                await devices.RetrieveSeriesRelatedToDevice(e.SerialNumber);
                await Get<IJobsBusiness>().SynchronizeJobsAsync(e.SerialNumber);
                break;
            case BackgroundTaskType.SynchronizeJobs:
                await Get<IGraphsBusiness>().SynchronizeGraphsAsync(e.SerialNumber);
                break;
            case BackgroundTaskType.SynchronizeGraphs:
                if (await Get<IGeolocationProvider>().GetPositionAsync() is { } position)
                    await Get<IGeolocationsBusiness>().SendGeolocationAsync(e.SerialNumber, position.Longitude, position.Latitude);
                break;
            case BackgroundTaskType.ChangeSerialNumber:
                await devices.SynchronizeDeviceAsync(e.SerialNumber);
                await devices.SendConnectedDevicesAsync();
                break;
        }
    }

    public int Mark { get { lock (_tasks) return _tasks.Count; } }

    /// <summary>The first task of that type completed for that device since the mark, once its follow-up ran.</summary>
    public async Task<(string? Error, string? Success)> CompletedAsync(string serialNumber, BackgroundTaskType type, int mark = 0, int seconds = 60)
    {
        for (var deadline = DateTime.UtcNow.AddSeconds(seconds); DateTime.UtcNow < deadline; await Task.Delay(100))
            lock (_tasks)
                if (_tasks.Skip(mark).FirstOrDefault(t => t.SerialNumber == serialNumber && t.Type == type && t.Continued) is { SerialNumber: not null } task)
                    return (task.Error, task.Success);
        throw new TimeoutException($"{type} of {serialNumber} did not complete");
    }

    /// <summary>Plugs a simulated device and waits for the end of its chain (graphs sent, position posted).</summary>
    public async Task<SimulatedDevice> PlugAsync(string serialNumber, Action<Device.SimulatorOptions>? configure = null)
    {
        var mark = Mark;
        var device = new SimulatedDevice(serialNumber, options =>
        {
            options.SoftwareVersion = "DS2-2.5.3";
            options.PortsFolder = Environment.GetEnvironmentVariable("ZALVIMEX_SIMULATED_PORTS");
            configure?.Invoke(options);
        });
        await CompletedAsync(serialNumber, BackgroundTaskType.SynchronizeGraphs, mark);
        return device;
    }

    /// <summary>The content of a file the server keeps in its data folder, once it holds the text.</summary>
    public async Task<string> ReceivedAsync(string file, string text)
    {
        string path = Path.Combine(Server.DataDirectory, file), content = "";
        for (int i = 0; i < 100 && !content.Contains(text); i++, await Task.Delay(100))
            content = File.Exists(path) ? File.ReadAllText(path) : "";
        Assert.Contains(text, content);
        return content;
    }

    public async Task<JsonNode> HubStateAsync() =>
        JsonNode.Parse(await Server.OperatorAsync(HttpMethod.Get, "/operator/state"))!["hubs"]![Server.User]!;

    public async Task DisposeAsync()
    {
        Server.Dispose();
        // A close stalled on a port that went away must not hold the run.
        try
        {
            await Task.Run(() => Services.DisposeAsync().AsTask()).WaitAsync(TimeSpan.FromSeconds(30));
        }
        catch (TimeoutException)
        {
        }
        try { Directory.Delete(_root, true); } catch (IOException) { }
    }
}
