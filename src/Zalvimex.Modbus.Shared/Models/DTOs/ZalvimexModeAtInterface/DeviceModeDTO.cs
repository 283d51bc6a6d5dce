/*
 * Packed four-byte record of two 16-bit values, fDeviceMode at offset 0 and fZalvimexVersion at
 * offset 2.
 */
using System.Runtime.InteropServices;

namespace Zalvimex.Modbus.Shared.Models.DTOs.ZalvimexModeAtInterface
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DeviceModeDTO
    {
        [MarshalAs(UnmanagedType.U2)]
        public ushort fDeviceMode;

        [MarshalAs(UnmanagedType.U2)]
        public ushort fZalvimexVersion;
    }
}
