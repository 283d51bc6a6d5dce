using System.IO.Ports;
using Zalvimex.Modbus.Constants;
using Zalvimex.Modbus.Shared.Interfaces.Serial;

namespace Zalvimex.Modbus.Serial;

/// <summary>
/// Serial link over System.IO.Ports with the line settings of SerialPortConstants. A port without
/// modem-control lines (a pseudo-terminal) refuses the RTS and CTS queries: the link then keeps the
/// RTS state itself and reports CTS as held.
/// </summary>
public sealed class SystemSerialLink : ISerialLink
{
    private readonly SerialPort _port = new()
    {
        BaudRate = SerialPortConstants.BaudRate,
        Parity = SerialPortConstants.ParityBit,
        StopBits = SerialPortConstants.StopBitCount,
        DataBits = SerialPortConstants.DataBits,
        ReadTimeout = SerialPortConstants.ReadTimeout,
        WriteTimeout = SerialPortConstants.WriteTimeout
    };
    private bool _rtsEnable;

    public string PortName => _port.PortName;
    public bool IsOpen => _port.IsOpen;
    public int ReadTimeout { get => _port.ReadTimeout; set => _port.ReadTimeout = value; }

    public bool RtsEnable
    {
        get => _rtsEnable;
        set
        {
            _rtsEnable = value;
            try
            {
                if (_port.IsOpen) _port.RtsEnable = value;
            }
            catch (IOException)
            {
                // No modem-control lines: the state is kept here only.
            }
        }
    }

    public bool CtsHolding
    {
        get
        {
            try
            {
                return _port.CtsHolding;
            }
            catch (IOException)
            {
                return true;
            }
        }
    }

    public void Open(string portName)
    {
        _port.PortName = portName;
        _port.Open();
    }

    public void Close()
    {
        // SerialPort.Close waits for every queued write to be sent, which never ends once nothing
        // reads the other end: what is left to send is dropped and the stream closed first.
        try
        {
            if (_port.IsOpen)
            {
                _port.DiscardOutBuffer();
                _port.BaseStream.Dispose();
            }
        }
        catch (IOException)
        {
        }
        _port.Close();
    }

    public void Write(byte[] buffer, int offset, int count) => _port.Write(buffer, offset, count);

    public int Read(byte[] buffer, int offset, int count) => _port.Read(buffer, offset, count);

    public void DiscardInBuffer() => _port.DiscardInBuffer();

    public void DiscardOutBuffer() => _port.DiscardOutBuffer();

    public void Dispose() => Close();
}
