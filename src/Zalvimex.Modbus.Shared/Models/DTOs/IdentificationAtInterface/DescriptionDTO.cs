/*
 * Wraps a fixed 20-byte array for marshalling, and JsonIgnore keeps those raw bytes out of JSON
 * output.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace Zalvimex.Modbus.Shared.Models.DTOs.IdentificationAtInterface
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DescriptionDTO
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
        [JsonIgnore]
        public byte[] fDescription;
    }
}
