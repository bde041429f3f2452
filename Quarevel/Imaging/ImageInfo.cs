using System.Drawing;

namespace Quarevel.Imaging
{
    /// <summary>
    /// The properties of an image file that a preview reports: its size and its EXIF exposure.
    /// </summary>
    public class ImageInfo
    {
        public Size Size { get; set; }

        /// <summary>
        /// Seconds; 0 when the file doesn't tell.
        /// </summary>
        public float ExposureTime { get; set; }

        /// <summary>
        /// 0 when the file doesn't tell.
        /// </summary>
        public int Iso { get; set; }

        /// <summary>
        /// The properties of a photo read from its file.
        /// </summary>
        public static ImageInfo FromPhoto(PhotoImage photo)
        {
            int[] exif = photo.ExifBuffer;
            ImageInfo info = new ImageInfo();
            info.Size = photo.Size;
            info.ExposureTime = exif[1] > 0 ? (float)exif[0] / exif[1] : 0;
            info.Iso = exif[5];
            return info;
        }
    }
}
