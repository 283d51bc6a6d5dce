/*
 * Explicit 24-byte layout with a 20-byte fixed-length name at offset 0 and a 32-bit size at offset
 * 20.
 */
using System.Runtime.InteropServices;

namespace Zalvimex.Modbus.Shared.Models.DTOs.FileSystemAtInterface
{
    [StructLayout(LayoutKind.Explicit, Pack = 1)]
    public struct FileInformationDTO
    {
        [FieldOffset(0)]
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
        public string fName;

        [FieldOffset(20)]
        [MarshalAs(UnmanagedType.U4)]
        public uint fSize;
    }
}
