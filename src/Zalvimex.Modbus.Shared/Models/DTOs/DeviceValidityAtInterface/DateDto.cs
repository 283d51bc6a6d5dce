/*
 * Packed four-byte date record with no padding: day at byte 0, month at byte 1, and the year as a
 * 16-bit value at bytes 2 and 3.
 */
using System.Runtime.InteropServices;

namespace Zalvimex.Modbus.Shared.Models.DTOs.DeviceValidityAtInterface
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DateDto
    {
        [MarshalAs(UnmanagedType.U1)]
        public byte fDay;

        [MarshalAs(UnmanagedType.U1)]
        public byte fMonth;

        [MarshalAs(UnmanagedType.U2)]
        public ushort fYear;
    }
}
