/*
 * Sequential, byte-packed copy of the native DEVICE_INFO_TYPE record, marshalled field by field
 * with fixed 6-byte version arrays; the raw arrays and the description struct are hidden from
 * JSON, and three computed properties expose them as UTF-8 text instead.
 */
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json.Serialization;

namespace Zalvimex.Modbus.Shared.Models.DTOs.IdentificationAtInterface
{
    /// <summary>
    /// DTO corresponding to the DEVICE_INFO_TYPE structure of the DETECT2 Lib
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct DeviceInformationDTO
    {
        [MarshalAs(UnmanagedType.U2)]
        public ushort fDeviceID;
        [MarshalAs(UnmanagedType.U2)]
        public ushort fType;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        [JsonIgnore]
        public byte[] fBootVersion;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        [JsonIgnore]  
        public byte[] fSoftVersion;
        [JsonIgnore]
        public DescriptionDTO fDescription;

        /// <summary>
        /// All 6 bytes are decoded, so any zero padding stays in the string as NUL characters; a
        /// null array, as in a default struct, makes GetString throw.
        /// </summary>
        public string BootVersion => Encoding.UTF8.GetString(fBootVersion);

        public string SoftVersion => Encoding.UTF8.GetString(fSoftVersion);

        public string Description => Encoding.UTF8.GetString(fDescription.fDescription);
    }
}
