using Device;

namespace Zalvimex.Tests.Shared;

/// <summary>
/// Starts a stand-in device (stubs/Device) in this process, announced in its own simulated-port
/// folder; the state it was sent is in State. Needs a reference to stubs/Device/Device.csproj.
/// </summary>
public sealed class SimulatedDevice : IDisposable
{
    public string PortsFolder { get; } = Directory.CreateTempSubdirectory("zalvimex-ports").FullName;
    public Simulator Simulator { get; }
    public SimulatorState State => Simulator.State;

    public SimulatedDevice(string serialNumber, Action<SimulatorOptions>? configure = null)
    {
        var options = new SimulatorOptions { SerialNumber = serialNumber, PortsFolder = PortsFolder };
        configure?.Invoke(options);
        Simulator = new Simulator(options);
        Simulator.Start();
    }

    public void Dispose()
    {
        Simulator.Dispose();
        Directory.Delete(PortsFolder, true);
    }
}
