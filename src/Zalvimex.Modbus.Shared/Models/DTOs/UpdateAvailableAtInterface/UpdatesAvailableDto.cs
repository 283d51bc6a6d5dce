/*
 * Carries two 32-bit unsigned version numbers; sequential layout with Pack = 1 marshals them as 8
 * bytes, software version first.
 */
using System.Runtime.InteropServices;

namespace Zalvimex.Modbus.Shared.Models.DTOs.UpdateAvailableAtInterface
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct UpdatesAvailableDto
    {
        [MarshalAs(UnmanagedType.U4)]
        public uint lastSwVersion;

        [MarshalAs(UnmanagedType.U4)]
        public uint lastDbVersion;
    }
}
