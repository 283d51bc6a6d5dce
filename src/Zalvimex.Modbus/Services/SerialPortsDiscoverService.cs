using Zalvimex.Modbus.Shared.Interfaces;
using Zalvimex.Modbus.Shared.Interfaces.Serial;
using Zalvimex.Modbus.Shared.Models.Events;

namespace Zalvimex.Modbus.Services;

/// <summary>
/// Follows the serial ports of the acquisition devices, known by the USB ids of their serial
/// adapters: each PortsChanged compares the port list with the previous one and raises connected
/// or disconnected for each port that appeared or went away.
/// </summary>
public class SerialPortsDiscoverService : IDevicesDiscoverService
{
    // Virtual COM port of the devices, and the RS-485 adapter of the RTS-driven bus devices.
    private static readonly (ushort VendorId, ushort ProductId)[] DeviceAdapters = [(0x0483, 0x5740), (0x0403, 0x6001)];
    private static readonly (ushort VendorId, ushort ProductId)[] RtsAdapters = [(0x0403, 0x6001)];

    private readonly ILogger<SerialPortsDiscoverService> _logger;
    private readonly ISerialPortEnumerator _portEnumerator;
    private readonly object _lock = new();
    private Dictionary<string, SerialPortInfo> _ports = new();
    private bool _discovering;

    public event EventHandler<ComPortEventArgs>? OnComPortConnected;
    public event EventHandler<ComPortEventArgs>? OnComPortDisconnected;

    public SerialPortsDiscoverService(ILogger<SerialPortsDiscoverService> logger, ISerialPortEnumerator portEnumerator)
    {
        _logger = logger;
        _portEnumerator = portEnumerator;
    }

    /// <summary>
    /// Ports already plugged are reported as connected at once.
    /// </summary>
    public void StartDiscover()
    {
        lock (_lock)
        {
            if (_discovering) return;
            _discovering = true;
        }
        _portEnumerator.PortsChanged += OnPortsChanged;
        _portEnumerator.StartWatching();
        OnPortsChanged(this, EventArgs.Empty);
    }

    /// <summary>
    /// Forgets the known ports, so the next start reports every plugged port again.
    /// </summary>
    public void StopDiscover()
    {
        lock (_lock)
        {
            if (!_discovering) return;
            _discovering = false;
            _ports = new();
        }
        _portEnumerator.PortsChanged -= OnPortsChanged;
        _portEnumerator.StopWatching();
    }

    public bool IsRtsComDevice(string portName)
    {
        lock (_lock)
        {
            return _ports.TryGetValue(portName, out var port) && RtsAdapters.Contains((port.VendorId, port.ProductId));
        }
    }

    private void OnPortsChanged(object? sender, EventArgs e)
    {
        List<string> connected, disconnected;
        lock (_lock)
        {
            if (!_discovering) return;
            var ports = _portEnumerator.GetPorts()
                .Where(p => DeviceAdapters.Contains((p.VendorId, p.ProductId)))
                .ToDictionary(p => p.PortName);
            connected = ports.Keys.Except(_ports.Keys).ToList();
            disconnected = _ports.Keys.Except(ports.Keys).ToList();
            _ports = ports;
        }

        foreach (var port in disconnected)
        {
            _logger.LogInformation("Serial port '{port}' disconnected", port);
            OnComPortDisconnected?.Invoke(this, new ComPortEventArgs { comPort = port });
        }
        foreach (var port in connected)
        {
            _logger.LogInformation("Serial port '{port}' connected", port);
            OnComPortConnected?.Invoke(this, new ComPortEventArgs { comPort = port });
        }
    }
}
