/*
 * Describes one zone header packed to 1+1+20+4+4 = 30 bytes. Its name width comes from ZoneConsts,
 * not from ZonesDeviceConsts.CLN_ZONE_NAME_LENGTH; both are 20.
 */
using System.Runtime.InteropServices;

namespace Zalvimex.Modbus.Shared.Models.Updates
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CLN_HEADER_ZONE_V101
    {
        public byte fIndice;
        public byte fCodeZone;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = ZoneConsts.ZONE_MAX_NAME_LENGTH)]
        public byte[] fZoneName;

        public uint fAddress;
        public uint fSize;
    }
}
