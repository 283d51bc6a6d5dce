/*
 * Packed four-byte record with fBlockSize and fZones as single bytes, then fFlashPages as a 16-bit
 * value at offset 2.
 */
using System.Runtime.InteropServices;

namespace Zalvimex.Modbus.Shared.Models.DTOs.UpdateAtInterface
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct UpdateInformationDTO
    {
        [MarshalAs(UnmanagedType.U1)]
        public byte fBlockSize;

        [MarshalAs(UnmanagedType.U1)]
        public byte fZones;

        [MarshalAs(UnmanagedType.U2)]
        public ushort fFlashPages;
    }
}
