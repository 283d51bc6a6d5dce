/*
 * Describes a device header laid out byte for byte. With Pack = 1 the fields take 2+2+20+6+6+1 =
 * 37 bytes in declared order, with no padding before the trailing byte.
 */
using System.Runtime.InteropServices;

namespace Zalvimex.Modbus.Shared.Models.Updates
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CLN_HEADER_DEVICE_V101
    {
        public ushort fDeviceId;
        public ushort fTypeDev;

        /// <summary>
        /// ByValArray makes the marshaller treat this field as exactly SizeConst bytes inline, so
        /// its width doesn't depend on the name's length.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = ZonesDeviceConsts.CLN_DEVICE_NAME_LENGTH)]
        public byte[] fTargetDeviceName;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public byte[] fVersionBoot;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public byte[] fVersionSoft;

        public byte fZonesCount;
    }
}
