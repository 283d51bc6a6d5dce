using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Zalvimex.Common.Shared.Configuration;
using Zalvimex.Common.Shared.Platform;
using Zalvimex.Modbus.Helpers;
using Zalvimex.Modbus.Serial;
using Zalvimex.Modbus.Shared.Interfaces;
using Zalvimex.Modbus.Shared.Interfaces.AtProtocol;
using Zalvimex.Modbus.Shared.Interfaces.Serial;
using Zalvimex.Modbus.Shared.Models;
using Zalvimex.Modbus.Shared.Models.Enums;
using Zalvimex.Modbus.Shared.Models.Events;
using Zalvimex.Tests.Shared;

namespace Zalvimex.Modbus.Tests;

/// <summary>
/// The serial device layer as the program joins it: 014's registrations with the system serial
/// link, discovery over the simulated ports, and on each connected port what 001's
/// DevicesBusiness.IdentifyDeviceAsync does (recognise, then attach the protocol to the device
/// known by that serial number or to a new one).
/// </summary>
public sealed class DeviceLayer : IDisposable
{
    static DeviceLayer()
    {
        var root = Directory.CreateTempSubdirectory("zalvimex-modbus-tests").FullName;
        ZalvimexPlatform.Paths = new DefaultAppPaths(root, root);
    }

    private readonly ServiceProvider _services;
    private readonly List<IAtDevice> _devices = [];
    private readonly SemaphoreSlim _identified = new(0);

    public UserSettings UserSettings => _services.GetRequiredService<IOptionsMonitor<UserSettings>>().CurrentValue;

    public DeviceLayer(SimulatedDevice device)
    {
        var services = new ServiceCollection();
        services.AddLogging();
        services.AddLocalization(options => options.ResourcesPath = "Cultures");
        services.Configure<ToolsSettings>(tools => tools.WaitForReadyInSeconds = 1);
        services.AddSingleton<ISerialLinkFactory, SystemSerialLinkFactory>();
        services.AddSingleton<ISerialPortEnumerator>(new SimulatedDevicePorts(device.PortsFolder));
        services.RegisterModbusServices();
        _services = services.BuildServiceProvider();

        var discover = _services.GetRequiredService<IDevicesDiscoverService>();
        discover.OnComPortConnected += (_, e) => Identify(e.comPort);
        discover.StartDiscover();
    }

    public IModbusAtProtocol NewProtocol() => _services.GetRequiredService<IModbusAtProtocol>();

    private void Identify(string port)
    {
        var protocol = NewProtocol();
        protocol.ConnectProtocol(port);
        foreach (var recognition in _services.GetServices<IAtDeviceRecognitionService>().OrderBy(r => r.Priority))
        {
            if (!recognition.Identify(protocol)) continue;
            IAtDevice? device;
            lock (_devices)
            {
                device = _devices.FirstOrDefault(d => d.SerialNumber == recognition.SerialNumber);
                if (device == null)
                {
                    device = _services.GetRequiredService<AtDeviceServiceResolver>()(recognition.SerialNumber);
                    device.RegisterIdentification(recognition.SerialNumber, recognition.DeviceInformation);
                    _devices.Add(device);
                }
            }
            device.ConnectToAsync(protocol).Wait();
            _identified.Release();
            return;
        }
    }

    /// <summary>The next device identified on a connected port.</summary>
    public IAtDevice WaitForDevice()
    {
        Assert.True(_identified.Wait(TimeSpan.FromSeconds(10)), "no device identified");
        lock (_devices) return _devices.Single();
    }

    /// <summary>Starts a task on the device and waits for its completion event.</summary>
    public static BackgroundTaskProgressDataEventArgs Run(IAtDevice device, Func<IAtDevice, Task> start, int timeoutSeconds = 30)
    {
        var completed = new TaskCompletionSource<BackgroundTaskProgressDataEventArgs>();
        EventHandler<BackgroundTaskProgressDataEventArgs> handler = (_, e) => completed.TrySetResult(e);
        device.OnBackgroundTaskCompleted += handler;
        try
        {
            start(device).Wait();
            Assert.True(completed.Task.Wait(TimeSpan.FromSeconds(timeoutSeconds)), "task did not complete");
            return completed.Task.Result;
        }
        finally
        {
            device.OnBackgroundTaskCompleted -= handler;
        }
    }

    public void Dispose() => _services.Dispose();
}
