using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZaltaNix
{
    /// <summary>
    /// Helpers that look at what a control shows.
    /// </summary>
    public static class PMControlUtils
    {
        /// <summary>
        /// Tells the brightness of what a control shows on screen at a point, for instance to pick
        /// a black or white outline that stands out. The control's area is read from the screen
        /// once, at the first question; Dispose frees that copy.
        /// </summary>
        public class ColorFinder : IDisposable
        {
            private Control control;
            private Bitmap shown;

            public ColorFinder(Control control)
            {
                this.control = control;
            }

            /// <summary>
            /// The luminance 0..255 (0.299 red + 0.587 green + 0.114 blue) of the control's pixel
            /// at point, in client coordinates; a point outside the control takes the nearest
            /// pixel inside.
            /// </summary>
            public int GetLuminanceAtPoint(Point point)
            {
                if (shown == null)
                {
                    Size size = control.ClientSize;
                    shown = new Bitmap(Math.Max(1, size.Width), Math.Max(1, size.Height));
                    using (Graphics g = Graphics.FromImage(shown))
                        g.CopyFromScreen(control.PointToScreen(Point.Empty), Point.Empty, shown.Size);
                }

                Color color = shown.GetPixel(Math.Max(0, Math.Min(shown.Width - 1, point.X)),
                                             Math.Max(0, Math.Min(shown.Height - 1, point.Y)));
                return (299 * color.R + 587 * color.G + 114 * color.B + 500) / 1000;
            }

            public void Dispose()
            {
                if (shown != null)
                {
                    shown.Dispose();
                    shown = null;
                }
            }
        }
    }
}
