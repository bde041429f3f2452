using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace ZaltaNix
{
    /// <summary>
    /// The screen's resolution as ratios to the 96 DPI that the controls are laid out for.
    /// </summary>
    public static class GraphicsUtils
    {
        private static SizeF dpi = SizeF.Empty;

        private static SizeF Dpi
        {
            get
            {
                if (dpi.IsEmpty)
                {
                    using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
                        dpi = new SizeF(g.DpiX, g.DpiY);
                }
                return dpi;
            }
        }

        public static float DpiRatioX
        {
            get { return Dpi.Width / 96f; }
        }

        public static float DpiRatioY
        {
            get { return Dpi.Height / 96f; }
        }

        [DllImport("Msvfw32.dll")]
        private static extern IntPtr DrawDibOpen();

        private static IntPtr drawDibHandle = IntPtr.Zero;

        /// <summary>
        /// The DrawDib handle that DrawDibDraw draws through, opened on first use and kept for
        /// the process.
        /// </summary>
        public static IntPtr DrawDIBHandle
        {
            get
            {
                if (drawDibHandle == IntPtr.Zero)
                    drawDibHandle = DrawDibOpen();
                return drawDibHandle;
            }
        }
    }
}
