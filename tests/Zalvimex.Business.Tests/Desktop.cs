using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using WebSocketAPI.Client.Shared.Interfaces;
using WebSocketAPI.Client.Shared.Interfaces.Clients;
using WebSocketAPI.Common.Interfaces.Receivers;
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
using Zalvimex.Platform.Windows;
using Zalvimex.Services;
using Zalvimex.Services.Helpers;
using Zalvimex.Tests.Shared;
using Zalvimex.ViewModels;
using Zalvimex.WebSocket.SignalR.Helpers;

// Environment variables, the platform paths and the simulated ports are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Zalvimex.Business.Tests;

/// <summary>
/// Every test class marked [Collection(nameof(Desktop))] shares one Desktop, which xUnit
/// initialises before the first of them and disposes after the last.
/// </summary>
[CollectionDefinition(nameof(Desktop))]
public sealed class DesktopCollection : ICollectionFixture<Desktop>;

/// <summary>
/// The desktop as App.BuildHost and Program.RegisterPlatformServices join it, signed in to a
/// stand-in server with both hubs started; plugged devices are followed by the program's own
/// ConnectedDevicesViewModel: identified, reported, made ready, then its follow-up chain.
/// </summary>
public sealed class Desktop : IAsyncLifetime
{
    private readonly List<(string SerialNumber, BackgroundTaskType Type, string? Error, string? Success)> _tasks = [];

    private readonly string _root = Directory.CreateTempSubdirectory("zalvimex-business").FullName;
    public StandInServer Server { get; }
    public ServiceProvider Services { get; private set; } = null!;
    public T Get<T>() where T : notnull => Services.GetRequiredService<T>();

    public Desktop() : this([]) { }

    /// <param name="serverArguments">more stand-in server options, for a desktop of its own outside the collection</param>
    internal Desktop(string[] serverArguments) => Server = new(arguments: serverArguments);

    public async Task InitializeAsync()
    {
        // Prepends stubs/bin, so a program started by name is looked up there first; ':' is the
        // separator Linux and macOS use.
        Environment.SetEnvironmentVariable("PATH", Path.Combine(StandInServer.RepositoryRoot, "stubs", "bin") + ":" + Environment.GetEnvironmentVariable("PATH"));
        Environment.SetEnvironmentVariable("ZALVIMEX_BROWSER_LOG", Path.Combine(_root, "browser.log"));
        Environment.SetEnvironmentVariable("ZALVIMEX_REGISTRY_FILE", Path.Combine(_root, "registry.json"));
        Environment.SetEnvironmentVariable("ZALVIMEX_TOASTS_FILE", Path.Combine(_root, "toasts.jsonl"));
        // SimulatedPorts lists one port per .port file in this folder, and Plug points each
        // simulator here, so the desktop sees plugged devices.
        Environment.SetEnvironmentVariable("ZALVIMEX_SIMULATED_PORTS", Directory.CreateDirectory(Path.Combine(_root, "ports")).FullName);
        Environment.SetEnvironmentVariable("ZALVIMEX_GEOPOSITION", "48.8566,2.3522");
        // Set before the configuration is built, because SetBasePath below resolves the user
        // configuration file against ConfigDirectory.
        ZalvimexPlatform.Paths = new DefaultAppPaths(Path.Combine(_root, "data"), Path.Combine(_root, "config"));

        // Later sources override earlier ones, so a user configuration file, when present, takes
        // precedence over the server keys.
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
        services.AddSingleton<IDeviceActivity, DeviceActivity>();
        services.AddSingleton<ConnectedDevicesViewModel>();
        services.AddSingleton<HeartbeatService>();
        services.AddSingleton<IDialogService, DialogService>();
        services.AddSingleton<IWindowService, SingleViewWindowService>();
        services.RegisterSignalRServices(configuration);
        services.AddLocalization(options => options.ResourcesPath = "Cultures");
        services.RegisterLoopbackAuthorizationChannel();
        services.AddSingleton<ISerialLinkFactory, SystemSerialLinkFactory>();
        services.RegisterWindowsPlatform();
        Services = services.BuildServiceProvider();

        // App.InstantiateViewModels, then MainWindowViewModel: receivers at start; configuration, then the hubs on login.
        Get<ConnectedDevicesViewModel>();
        Get<IDevicesManager>().OnBackgroundTaskCompleted += (_, e) =>
        {
            lock (_tasks) _tasks.Add((e.SerialNumber, e.BackgroundTaskType, e.Error, e.SuccessMessage));
        };
        Get<IDevicesClient>().RegisterReceiver(Get<IDevicesReceiver>());
        Get<IZalvimexClient>().RegisterReceiver(Get<IZalvimexReceiver>());
        // A failed login throws here, which fails every test in the collection.
        Assert.True(await Get<ITokensManager>().LoginAsync());
        await Get<IConfigurationsBusiness>().LoadUserConfigurationAsync();
        await StartAsync(Get<IDevicesClient>());
        await StartAsync(Get<IZalvimexClient>());
    }

    /// <summary>
    /// The handler is attached before StartAsync, so an opening during the call is not missed.
    /// TrySetResult ignores later openings. Without an opening within 30 seconds, WaitAsync throws
    /// TimeoutException.
    /// </summary>
    private static async Task StartAsync<TReceiver>(IWebSocketClient<TReceiver> client)
    {
        var opened = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        client.OnConnectionOpened += (_, _) => opened.TrySetResult();
        await client.StartAsync(null);
        await opened.Task.WaitAsync(TimeSpan.FromSeconds(30));
    }

    public int Mark { get { lock (_tasks) return _tasks.Count; } }

    /// <summary>The first task of that type completed for that device since the mark.</summary>
    public async Task<(string? Error, string? Success)> CompletedAsync(string serialNumber, BackgroundTaskType type, int mark = 0, int seconds = 60)
    {
        // Polls every 100 ms until the deadline, looking only past mark: with mark 5, the first
        // five entries are skipped. When nothing matches, FirstOrDefault yields a default tuple
        // with a null SerialNumber, which the pattern rejects.
        for (var deadline = DateTime.UtcNow.AddSeconds(seconds); DateTime.UtcNow < deadline; await Task.Delay(100))
            lock (_tasks)
                if (_tasks.Skip(mark).FirstOrDefault(t => t.SerialNumber == serialNumber && t.Type == type) is { SerialNumber: not null } task)
                    return (task.Error, task.Success);
        throw new TimeoutException($"{type} of {serialNumber} did not complete");
    }

    /// <summary>Plugs a simulated device and waits for the end of its chain (graphs sent).</summary>
    public async Task<SimulatedDevice> PlugAsync(string serialNumber, Action<Device.SimulatorOptions>? configure = null)
    {
        // Taken before plugging, so a SynchronizeGraphs completed earlier for the same serial
        // number is not mistaken for this plug's.
        var mark = Mark;
        var device = Plug(serialNumber, configure);
        await CompletedAsync(serialNumber, BackgroundTaskType.SynchronizeGraphs, mark);
        return device;
    }

    /// <summary>
    /// Defaults are set before configure runs, so a caller may override them; PortsFolder replaces
    /// the device's own temporary folder with the shared one. Returns without waiting.
    /// </summary>
    public SimulatedDevice Plug(string serialNumber, Action<Device.SimulatorOptions>? configure = null) => new(serialNumber, options =>
    {
        options.SoftwareVersion = "DS2-2.5.3";
        options.PortsFolder = Environment.GetEnvironmentVariable("ZALVIMEX_SIMULATED_PORTS");
        configure?.Invoke(options);
    });

    public async Task DisposeAsync()
    {
        Server.Dispose();
        // A close stalled on a port that went away must not hold the run.
        try
        {
            // Task.Run puts the whole disposal on the thread pool, so WaitAsync can give up after
            // 30 seconds even if the disposal blocks synchronously.
            await Task.Run(() => Services.DisposeAsync().AsTask()).WaitAsync(TimeSpan.FromSeconds(30));
        }
        catch (TimeoutException)
        {
        }
        // An IOException while deleting is ignored, leaving the folder behind.
        try { Directory.Delete(_root, true); } catch (IOException) { }
    }
}
