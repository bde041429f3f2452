using System.Windows.Forms;

namespace Quarevel.Imaging
{
    /// <summary>
    /// Layout facts of the buffers that hold samples and display bitmaps, and of the screen.
    /// </summary>
    public static class QuarevelLib
    {
        /// <summary>
        /// The bytes of one row of width pixels of samplesPerPixel 8-bit samples, padded to a
        /// multiple of four as Windows bitmaps (DIBs) store their rows: 3 samples of a 10-pixel
        /// row give 32 bytes.
        /// </summary>
        public static int CalcRowStride(int width, int samplesPerPixel)
        {
            return (width * samplesPerPixel + 3) & ~3;
        }

        /// <summary>
        /// The name of the colour profile of the screen, or null when the screen has none. The X
        /// displays that this library runs on tell no profile, so it is always null here, and the
        /// photos are shown without colour management.
        /// </summary>
        public static string GetDefaultDisplayProfileName(Screen screen)
        {
            return null;
        }
    }
}
