/*
 * Packed ten-byte date and time record. A 16-bit fCode sits at offset 0, day at 2, month at 3, the
 * 16-bit year at 4 and 5, then hour, minute, second and fDummy at offsets 6 to 9.
 */
using System.Runtime.InteropServices;

namespace Zalvimex.Modbus.Shared.Models.DTOs.DateAtInterface
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DateDTO
    {
        [MarshalAs(UnmanagedType.U2)]
        public ushort fCode;

        [MarshalAs(UnmanagedType.U1)]
        public byte fDay;

        [MarshalAs(UnmanagedType.U1)]
        public byte fMonth;

        [MarshalAs(UnmanagedType.U2)]
        public ushort fYear;

        [MarshalAs(UnmanagedType.U1)]
        public byte fHour;

        [MarshalAs(UnmanagedType.U1)]
        public byte fMinute;

        [MarshalAs(UnmanagedType.U1)]
        public byte fSecond;

        /// <summary>
        /// This last byte keeps the total at ten bytes, an even count.
        /// </summary>
        [MarshalAs(UnmanagedType.U1)]
        public byte fDummy;
    }
}
