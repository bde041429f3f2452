using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Quarevel.Misc;

namespace ZaltaNix
{
    /// <summary>
    /// The skin images of the controls, read by name from the resource ZaltaNix.ControlImages,
    /// with the helpers that cut them into state slices and nine-slice pieces and join the pieces
    /// back into a face of any size. The images handed out are shared: callers must not dispose
    /// them, and copy one before changing it.
    /// </summary>
    public static class ControlImages
    {
        /// <summary>
        /// Border kept by SliceImage(Bitmap) on every side.
        /// </summary>
        private const int DefaultSliceMargin = 4;

        private static readonly ResourceManager resources = new ResourceManager("ZaltaNix.ControlImages", typeof(ControlImages).Assembly);
        private static readonly object cacheLock = new object();
        private static readonly Dictionary<string, Bitmap> imageCache = new Dictionary<string, Bitmap>();
        private static readonly ConditionalWeakTable<Bitmap[], JoinedImage> joinedCache = new ConditionalWeakTable<Bitmap[], JoinedImage>();
        private static Brush defaultFontBrush;

        /// <summary>
        /// The last face joined from one array of pieces.
        /// </summary>
        private class JoinedImage
        {
            public Size Size;
            public bool HighQuality;
            public Bitmap Image;
        }

        /// <summary>
        /// The named image scaled to the whole DPI step of the screen (1 up to 96 DPI, then 2, 3
        /// or 4), as the callers size their slices.
        /// </summary>
        public static Bitmap GetImage(string name)
        {
            return GetImage(name, GraphicsUtils.DpiRatioX, true);
        }

        /// <summary>
        /// The named image scaled by <paramref name="scale"/>; a scale of zero or less gives the
        /// image as stored. With <paramref name="roundToStep"/> the scale is first rounded up to
        /// a whole step from 1 to 4. Null when the resource holds no image of that name.
        /// </summary>
        public static Bitmap GetImage(string name, float scale, bool roundToStep)
        {
            float factor = scale <= 0 ? 1f : scale;
            if (roundToStep)
                factor = factor <= 1f ? 1f : factor <= 2f ? 2f : factor <= 3f ? 3f : 4f;

            string key = name + "@" + factor;
            lock (cacheLock)
            {
                Bitmap image;
                if (imageCache.TryGetValue(key, out image))
                    return image;

                Bitmap original = resources.GetObject(name) as Bitmap;
                if (original == null || factor == 1f)
                {
                    image = original;
                }
                else
                {
                    image = new Bitmap(Math.Max(1, (int)Math.Round(original.Width * factor)), Math.Max(1, (int)Math.Round(original.Height * factor)), PixelFormat.Format32bppArgb);
                    using (Graphics g = Graphics.FromImage(image))
                    {
                        g.InterpolationMode = InterpolationMode.NearestNeighbor;
                        g.PixelOffsetMode = PixelOffsetMode.Half;
                        g.DrawImage(original, new Rectangle(Point.Empty, image.Size), new Rectangle(Point.Empty, original.Size), GraphicsUnit.Pixel);
                    }
                }
                imageCache[key] = image;
                return image;
            }
        }

        /// <summary>
        /// State <paramref name="index"/> of a strip of square states: stacked vertically (each
        /// as high as the image is wide) or, when <paramref name="vertical"/> is false, side by
        /// side (each as wide as the image is high).
        /// </summary>
        public static Bitmap GetImage(string name, bool vertical, int index)
        {
            Bitmap image = GetImage(name);
            int side = vertical ? image.Width : image.Height;
            return GetImage(name, vertical, index, new Size(side, side));
        }

        /// <summary>
        /// State <paramref name="index"/>, of size <paramref name="sliceSize"/>, of a strip of
        /// states stacked vertically or, when <paramref name="vertical"/> is false, side by side.
        /// </summary>
        public static Bitmap GetImage(string name, bool vertical, int index, Size sliceSize)
        {
            Bitmap image = GetImage(name);
            string key = string.Format("{0}@{1}|{2}|{3}|{4}x{5}", name, GraphicsUtils.DpiRatioX, vertical, index, sliceSize.Width, sliceSize.Height);
            lock (cacheLock)
            {
                Bitmap slice;
                if (!imageCache.TryGetValue(key, out slice))
                {
                    slice = CutState(image, vertical, index, sliceSize);
                    imageCache[key] = slice;
                }
                return slice;
            }
        }

        /// <summary>
        /// The name of the dark-skin variant of an image ("_Dark" appended) when
        /// <paramref name="darkScheme"/> is set, otherwise the name itself.
        /// </summary>
        public static string GetSkinDependentFileName(string name, bool darkScheme)
        {
            return darkScheme ? name + "_Dark" : name;
        }

        /// <summary>
        /// Cuts a whole image into nine pieces keeping a border of the default margin.
        /// </summary>
        public static Bitmap[] SliceImage(Bitmap image)
        {
            return SliceImage(image, DefaultSliceMargin);
        }

        /// <summary>
        /// Cuts a whole image into nine pieces keeping a border of <paramref name="margins"/>
        /// pixels on every side.
        /// </summary>
        public static Bitmap[] SliceImage(Bitmap image, int margins)
        {
            return SliceImage(image, true, 0, image.Size, new Padding(margins));
        }

        /// <summary>
        /// Cuts state <paramref name="index"/> of a vertical strip into nine pieces keeping a
        /// border of <paramref name="border"/> pixels on every side.
        /// </summary>
        public static Bitmap[] SliceImage(Bitmap image, int index, Size sliceSize, int border)
        {
            return SliceImage(image, true, index, sliceSize, new Padding(border));
        }

        /// <summary>
        /// Cuts state <paramref name="index"/> (of size <paramref name="sliceSize"/>, stacked
        /// vertically or side by side) into the nine pieces of nine-slice scaling, row by row:
        /// top-left, top, top-right, left, centre, right, bottom-left, bottom, bottom-right. The
        /// corners are as big as the padding, so piece 0 gives the left and top border widths.
        /// </summary>
        public static Bitmap[] SliceImage(Bitmap image, bool vertical, int index, Size sliceSize, Padding padding)
        {
            Bitmap state = CutState(image, vertical, index, sliceSize);
            int[] xs = { 0, padding.Left, Math.Max(padding.Left, state.Width - padding.Right), state.Width };
            int[] ys = { 0, padding.Top, Math.Max(padding.Top, state.Height - padding.Bottom), state.Height };
            Bitmap[] pieces = new Bitmap[9];
            for (int row = 0; row < 3; row++)
            {
                for (int col = 0; col < 3; col++)
                {
                    Rectangle r = Rectangle.FromLTRB(xs[col], ys[row], Math.Max(xs[col], xs[col + 1]), Math.Max(ys[row], ys[row + 1]));
                    pieces[row * 3 + col] = Copy(state, r);
                }
            }
            state.Dispose();
            return pieces;
        }

        /// <summary>
        /// Joins the nine pieces of SliceImage into a face of <paramref name="size"/>: corners
        /// as they are, edges stretched along their length, the centre stretched both ways.
        /// <paramref name="highQuality"/> stretches with bicubic smoothing instead of copying
        /// pixels. The face is kept: asking again with the same pieces, size and quality gives
        /// the same bitmap, which callers must not dispose.
        /// </summary>
        public static Bitmap BuildJoinedControl(Bitmap[] images, Size size, bool highQuality)
        {
            lock (cacheLock)
            {
                JoinedImage joined = joinedCache.GetOrCreateValue(images);
                if (joined.Image != null && joined.Size == size && joined.HighQuality == highQuality)
                    return joined.Image;

                Bitmap face = new Bitmap(Math.Max(1, size.Width), Math.Max(1, size.Height), PixelFormat.Format32bppArgb);
                int left = images[0].Width, top = images[0].Height;
                int right = images[2].Width, bottom = images[6].Height;
                int[] xs = { 0, left, Math.Max(left, size.Width - right), size.Width };
                int[] ys = { 0, top, Math.Max(top, size.Height - bottom), size.Height };
                using (Graphics g = Graphics.FromImage(face))
                {
                    g.InterpolationMode = highQuality ? InterpolationMode.HighQualityBicubic : InterpolationMode.NearestNeighbor;
                    g.PixelOffsetMode = PixelOffsetMode.Half;
                    using (ImageAttributes attributes = new ImageAttributes())
                    {
                        // Tiling the edge pixels keeps stretched pieces from fading at their borders.
                        attributes.SetWrapMode(WrapMode.TileFlipXY);
                        for (int row = 0; row < 3; row++)
                        {
                            for (int col = 0; col < 3; col++)
                            {
                                Bitmap piece = images[row * 3 + col];
                                Rectangle dst = Rectangle.FromLTRB(xs[col], ys[row], xs[col + 1], ys[row + 1]);
                                if (dst.Width <= 0 || dst.Height <= 0)
                                    continue;
                                g.DrawImage(piece, dst, 0, 0, piece.Width, piece.Height, GraphicsUnit.Pixel, attributes);
                            }
                        }
                    }
                }
                joined.Size = size;
                joined.HighQuality = highQuality;
                joined.Image = face;
                return face;
            }
        }

        /// <summary>
        /// Sets the lightness of every pixel of <paramref name="bmp"/> to
        /// <paramref name="level"/> (0 black, 1 white), keeping its hue, saturation and alpha.
        /// </summary>
        public static void ChangeLightLevel(Bitmap bmp, float level)
        {
            for (int y = 0; y < bmp.Height; y++)
            {
                for (int x = 0; x < bmp.Width; x++)
                {
                    Color c = bmp.GetPixel(x, y);
                    bmp.SetPixel(x, y, FromHsl(c.A, c.GetHue(), c.GetSaturation(), level));
                }
            }
        }

        /// <summary>
        /// The brush of button text on the light skin.
        /// </summary>
        public static Brush DefaultFontBrush
        {
            get
            {
                if (defaultFontBrush == null)
                    defaultFontBrush = new SolidBrush(QuarevelConstants.ColorForeDark);
                return defaultFontBrush;
            }
        }

        /// <summary>
        /// The width in pixels of <paramref name="text"/> in the control's font.
        /// </summary>
        public static int GetTextWidth(Control control, string text)
        {
            return TextRenderer.MeasureText(text, control.Font).Width;
        }

        /// <summary>
        /// Whether the control sits on a dark form (background brightness below one half).
        /// </summary>
        public static bool IsDark(Control control)
        {
            Form form = control.FindForm();
            return form != null && form.BackColor.GetBrightness() < .5f;
        }

        private static Bitmap CutState(Bitmap image, bool vertical, int index, Size sliceSize)
        {
            Point origin = vertical ? new Point(0, index * sliceSize.Height) : new Point(index * sliceSize.Width, 0);
            return Copy(image, new Rectangle(origin, sliceSize));
        }

        private static Bitmap Copy(Bitmap image, Rectangle r)
        {
            Bitmap copy = new Bitmap(Math.Max(1, r.Width), Math.Max(1, r.Height), PixelFormat.Format32bppArgb);
            if (r.Width > 0 && r.Height > 0)
            {
                using (Graphics g = Graphics.FromImage(copy))
                {
                    g.CompositingMode = CompositingMode.SourceCopy;
                    g.DrawImage(image, new Rectangle(0, 0, r.Width, r.Height), r, GraphicsUnit.Pixel);
                }
            }
            return copy;
        }

        private static Color FromHsl(int alpha, float hue, float saturation, float lightness)
        {
            float q = lightness < .5f ? lightness * (1 + saturation) : lightness + saturation - lightness * saturation;
            float p = 2 * lightness - q;
            float h = hue / 360f;
            return Color.FromArgb(alpha, Channel(p, q, h + 1f / 3), Channel(p, q, h), Channel(p, q, h - 1f / 3));
        }

        private static int Channel(float p, float q, float t)
        {
            if (t < 0) t += 1;
            if (t > 1) t -= 1;
            float v = t < 1f / 6 ? p + (q - p) * 6 * t : t < .5f ? q : t < 2f / 3 ? p + (q - p) * (2f / 3 - t) * 6 : p;
            return Math.Max(0, Math.Min(255, (int)Math.Round(v * 255)));
        }
    }
}
