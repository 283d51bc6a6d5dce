using Zalvimex.Modbus.Shared.Interfaces.Serial;

namespace Zalvimex.Tests.Shared;

/// <summary>
/// The ports the simulated devices announce in a simulated-port folder, as the platform's port
/// enumerator reports them when the program runs (016 over stubs/Windows).
/// </summary>
public sealed class SimulatedDevicePorts(string folder) : ISerialPortEnumerator
{
    private FileSystemWatcher? _watcher;

    public event EventHandler? PortsChanged;

    public IReadOnlyList<SerialPortInfo> GetPorts() => Directory.GetFiles(folder, "*.port")
        .Select(file => ReadAnnouncement(file).Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        .Where(parts => parts.Length == 3)
        .Select(parts => new SerialPortInfo(parts[0], Convert.ToUInt16(parts[1], 16), Convert.ToUInt16(parts[2], 16)))
        .ToList();

    private static string ReadAnnouncement(string file)
    {
        try
        {
            return File.ReadAllText(file);
        }
        catch (IOException)
        {
            return ""; // unplugged meanwhile
        }
    }

    public void StartWatching()
    {
        _watcher = new FileSystemWatcher(folder) { EnableRaisingEvents = true };
        _watcher.Created += (_, _) => PortsChanged?.Invoke(this, EventArgs.Empty);
        _watcher.Deleted += (_, _) => PortsChanged?.Invoke(this, EventArgs.Empty);
        _watcher.Renamed += (_, _) => PortsChanged?.Invoke(this, EventArgs.Empty);
    }

    public void StopWatching() => _watcher?.Dispose();

    public void Dispose() => StopWatching();
}
