/*
 * Static readonly Modbus values shared across the library: frame sizes, function codes, register
 * groups, the station address and a retry count.
 */
namespace Zalvimex.Modbus.Constants;

public static class ModbusConstants
{
    public static readonly int MODBUS_BUFFER_SIZE = 300;
    public static readonly int TRAME_ERROR_LENGTH = 5;
    /// <summary>
    /// 0x03 and 0x10 are the standard Modbus codes for reading and writing holding registers.
    /// </summary>
    public static readonly byte MODBUS_READ_N_WORDS = 0x03;
    public static readonly byte MODBUS_WRITE_N_WORDS = 0x10;
    public static readonly byte MODBUS_WRITE_BIT = 0x05;
    public static readonly ushort GROUP_HISTORY = 0x0004;
    public static readonly ushort GROUP_GRAPHS = 0x0005;
    public static readonly byte STATION = 0xFF;
    public static readonly int MaxRetryCount = 3; // Standard number of retry
}
