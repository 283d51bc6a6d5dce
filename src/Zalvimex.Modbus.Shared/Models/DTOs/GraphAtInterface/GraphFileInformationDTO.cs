/*
 * Packed 62-byte record made of a 46-byte fixed name, a 32-bit size at offset 46, and a 12-byte
 * fixed original name at offset 50.
 */
using System.Runtime.InteropServices;

namespace Zalvimex.Modbus.Shared.Models.DTOs.GraphAtInterface
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct GraphFileInformationDTO
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 46)]
        public string fName;

        [MarshalAs(UnmanagedType.U4)]
        public uint fSize;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 12)]
        public string fOriginalName;
    }
}
