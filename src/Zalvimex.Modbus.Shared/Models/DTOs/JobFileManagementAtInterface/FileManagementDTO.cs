/*
 * Marshals to 22 bytes: group and action as 16-bit words, then an 18-byte fixed-length name. The
 * default sequential layout adds no padding here.
 */
using System.Runtime.InteropServices;

namespace Zalvimex.Modbus.Shared.Models.DTOs.JobFileManagementAtInterface
{
    public struct FileManagementDTO
    {
        [MarshalAs(UnmanagedType.U2)]
        public ushort fGroup;

        [MarshalAs(UnmanagedType.U2)]
        public ushort fAction;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 18)]
        public string fName;
    }
}
