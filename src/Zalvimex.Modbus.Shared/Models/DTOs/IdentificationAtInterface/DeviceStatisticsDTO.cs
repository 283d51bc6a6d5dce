/*
 * Packed eight-byte pair of 32-bit counters, fUptime at offset 0 and fOnDuration at offset 4.
 */
using System.Runtime.InteropServices;

namespace Zalvimex.Modbus.Shared.Models.DTOs.IdentificationAtInterface
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DeviceStatisticsDTO
    {
        [MarshalAs(UnmanagedType.U4)]
        public uint fUptime;

        [MarshalAs(UnmanagedType.U4)]
        public uint fOnDuration;
    }
}
