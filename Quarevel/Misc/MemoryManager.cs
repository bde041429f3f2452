using System;
using System.Runtime.InteropServices;

namespace Quarevel.Misc
{
    /// <summary>
    /// Allocates the unmanaged buffers (PBuffer) that hold samples and display bitmaps.
    /// </summary>
    public static class MemoryManager
    {
        /// <summary>
        /// Buffers from AllocOptimal start on this boundary, a cache line, which suits code that
        /// walks them row by row.
        /// </summary>
        public const int OptimalAlignment = 64;

        /// <summary>
        /// A buffer of size bytes whose address is aligned to OptimalAlignment; filled with zeros
        /// when clear is set.
        /// </summary>
        public static PBuffer AllocOptimal(int size, bool clear)
        {
            return Alloc(size, OptimalAlignment, clear);
        }

        /// <summary>
        /// A plain buffer of size bytes; filled with zeros when clear is set.
        /// </summary>
        public static PBuffer AllocMem(int size, bool clear)
        {
            return Alloc(size, 1, clear);
        }

        private static unsafe PBuffer Alloc(long size, int alignment, bool clear)
        {
            IntPtr block = Marshal.AllocHGlobal(new IntPtr(size + alignment - 1));
            long start = block.ToInt64();
            IntPtr address = new IntPtr((start + alignment - 1) / alignment * alignment);

            if (clear)
            {
                byte* p = (byte*)address.ToPointer();
                for (long i = 0; i < size; i++)
                    p[i] = 0;
            }
            return new PBuffer(block, address, size);
        }
    }
}
