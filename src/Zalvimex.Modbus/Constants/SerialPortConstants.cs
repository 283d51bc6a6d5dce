/*
 * Default serial line settings: 57600 baud, 8 data bits, even parity, one stop bit, and read and
 * write timeouts of 200.
 */
using System.IO.Ports;

namespace Zalvimex.Modbus.Constants;

public static class SerialPortConstants
{
    #region Default SerialPort constants

    public static readonly int BaudRate = 57600;
    public static readonly Parity ParityBit = Parity.Even;
    public static readonly StopBits StopBitCount = StopBits.One;
    public static readonly short DataBits = 8;
    public static readonly int ReadTimeout = 200;
    public static readonly int WriteTimeout = 200;

    #endregion
}
