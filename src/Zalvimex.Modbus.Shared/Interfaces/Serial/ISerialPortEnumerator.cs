/*
 * Lists serial ports with their vendor and product ids and raises PortsChanged while watching is
 * active.
 */
namespace Zalvimex.Modbus.Shared.Interfaces.Serial;

public interface ISerialPortEnumerator : IDisposable
{
    event EventHandler? PortsChanged;

    IReadOnlyList<SerialPortInfo> GetPorts();
    void StartWatching();
    void StopWatching();
}
