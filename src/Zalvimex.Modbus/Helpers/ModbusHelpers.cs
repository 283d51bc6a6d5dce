using Zalvimex.Modbus.Shared.Helpers;

namespace Zalvimex.Modbus.Helpers;

/// <summary>
/// Frame checks of Modbus RTU: the CRC-16 (polynomial 0xA001 reflected, initial value 0xFFFF) is
/// carried in the last two bytes of a frame, low byte first.
/// </summary>
public static class ModbusHelpers
{
    public static ushort CalculCRC(byte[] data)
    {
        ushort crc = 0xFFFF;
        foreach (var b in data)
        {
            crc ^= b;
            for (var bit = 0; bit < 8; bit++)
            {
                crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
            }
        }
        return crc;
    }

    public static bool CheckCRC(byte[] frame)
    {
        if (frame.Length < 3)
        {
            return false;
        }
        var crc = CalculCRC(frame.Take(frame.Length - 2).ToArray());
        return frame[^2] == BytesHelpers.GetLowByte(crc) && frame[^1] == BytesHelpers.GetHighByte(crc);
    }

    /// <summary>
    /// A reply is accepted when the expected number of bytes arrived and its CRC holds.
    /// </summary>
    public static bool CheckResponse(int bytesRead, byte[] frame, int expectedLen)
    {
        return bytesRead == expectedLen && frame.Length == expectedLen && CheckCRC(frame);
    }
}
