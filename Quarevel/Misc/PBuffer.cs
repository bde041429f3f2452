using System;
using System.Runtime.InteropServices;

namespace Quarevel.Misc
{
    /// <summary>
    /// A block of unmanaged memory (a photo's samples, a converted display bitmap). It is freed
    /// by Dispose.
    /// </summary>
    public class PBuffer : IDisposable
    {
        private IntPtr block;
        private IntPtr address;
        private long length;

        /// <summary>
        /// Wraps a block allocated with Marshal.AllocHGlobal; address lies inside it (it may be
        /// aligned past its start) and length bytes from there are usable.
        /// </summary>
        internal PBuffer(IntPtr block, IntPtr address, long length)
        {
            this.block = block;
            this.address = address;
            this.length = length;
        }

        public IntPtr Address
        {
            get { return address; }
        }

        public long Length
        {
            get { return length; }
        }

        public void Dispose()
        {
            if (block != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(block);
                block = address = IntPtr.Zero;
                length = 0;
            }
        }
    }
}
