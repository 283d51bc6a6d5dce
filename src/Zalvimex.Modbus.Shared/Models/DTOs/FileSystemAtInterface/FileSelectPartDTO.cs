/*
 * Explicit eight-byte request layout: a 16-bit file number at offset 0, a 32-bit offset at 2 and a
 * 16-bit size at 6, with no gaps between them.
 */
using System.Runtime.InteropServices;

namespace Zalvimex.Modbus.Shared.Models.DTOs.FileSystemAtInterface
{
    [StructLayout(LayoutKind.Explicit, Pack = 1)]
    public struct FileSelectPartDTO
    {
        [FieldOffset(0)]
        [MarshalAs(UnmanagedType.U2)]
        public ushort fNumFile;

        [FieldOffset(2)]
        [MarshalAs(UnmanagedType.U4)]
        public uint fOffset;

        [FieldOffset(6)]
        [MarshalAs(UnmanagedType.U2)]
        public ushort fSize;
    }
}
