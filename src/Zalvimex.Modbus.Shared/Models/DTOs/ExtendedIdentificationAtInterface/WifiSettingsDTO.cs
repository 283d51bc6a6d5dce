/*
 * Packed eight-byte settings block with no padding. A 32-bit fWifiBaudrate comes first, followed
 * by the single bytes fByWifiParity, fByCanal, fByNU and fByNU2 at offsets 4 to 7.
 */
using System.Runtime.InteropServices;

namespace Zalvimex.Modbus.Shared.Models.DTOs.ExtendedIdentificationAtInterface
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct WifiSettingsDTO
    {
        [MarshalAs(UnmanagedType.U4)]
        public uint fWifiBaudrate;

        [MarshalAs(UnmanagedType.U1)]
        public byte fByWifiParity;

        [MarshalAs(UnmanagedType.U1)]
        public byte fByCanal;

        [MarshalAs(UnmanagedType.U1)]
        public byte fByNU;

        [MarshalAs(UnmanagedType.U1)]
        public byte fByNU2;
    }
}
