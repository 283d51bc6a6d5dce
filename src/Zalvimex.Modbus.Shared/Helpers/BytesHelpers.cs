/*
 * Splits integers into bytes, parses hex text, and copies packed structs to and from byte arrays
 * through pinned memory.
 */
using System.Runtime.InteropServices;

namespace Zalvimex.Modbus.Shared.Helpers
{
    public static class BytesHelpers
    {
        /// <summary>
        /// Masking first keeps Convert.ToByte in range, so 0x1234 gives 0x34 and -1 gives 0xFF.
        /// </summary>
        public static byte GetLowByte(int value)
        {
            return Convert.ToByte(value & 0xff);
        }

        /// <summary>
        /// 0x1234 gives 0x12, and the mask drops any bits above 15.
        /// </summary>
        public static byte GetHighByte(int value)
        {
            return Convert.ToByte((value >> 8) & 0xff);
        }

        /// <summary>
        /// Pinning stops the GC from moving the array while T is read from its first byte, so the
        /// array needs at least Marshal.SizeOf&lt;T&gt;() bytes.
        /// </summary>
        public static T ByteArrayToStructure<T>(byte[] bytes) where T : struct
        {
            T stuff;
            GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                stuff = Marshal.PtrToStructure<T>(handle.AddrOfPinnedObject());
            }
            finally
            {
                handle.Free();
            }
            return stuff;
        }

        public static byte[] RawSerialize(this object anything)
        {
            int rawSize = Marshal.SizeOf(anything);
            byte[] rawDatas = new byte[rawSize];
            GCHandle handle = GCHandle.Alloc(rawDatas, GCHandleType.Pinned);
            IntPtr buffer = handle.AddrOfPinnedObject();
            Marshal.StructureToPtr(anything, buffer, false);
            handle.Free();
            return rawDatas;
        }

        /// <summary>
        /// Reads two hex digits at each even index, so "0A1F" gives {0x0A, 0x1F}; the text must
        /// hold an even number of digits.
        /// </summary>
        public static byte[] StringToByteArray(string hex)
        {
            return Enumerable.Range(0, hex.Length)
                             .Where(x => x % 2 == 0)
                             .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                             .ToArray();
        }
    }
}
