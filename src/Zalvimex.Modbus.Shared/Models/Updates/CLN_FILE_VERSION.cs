/*
 * Pairs a file code with a version as two 16-bit fields, packed into 4 bytes.
 */
using System.Runtime.InteropServices;

namespace Zalvimex.Modbus.Shared.Models.Updates
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CLN_FILE_VERSION
    {
        public ushort fCodeFile;
        public ushort fVersion;
    }
}
