/*
 * Abstracts a serial port so protocol code can open it by name, move raw byte ranges, drive RTS,
 * sense CTS, set a read timeout and discard buffers.
 */
namespace Zalvimex.Modbus.Shared.Interfaces.Serial;

public interface ISerialLink : IDisposable
{
    string PortName { get; }
    bool IsOpen { get; }
    bool RtsEnable { get; set; }
    bool CtsHolding { get; }
    int ReadTimeout { get; set; }

    void Open(string portName);
    void Close();

    void Write(byte[] buffer, int offset, int count);
    int Read(byte[] buffer, int offset, int count);

    void DiscardInBuffer();
    void DiscardOutBuffer();
}
