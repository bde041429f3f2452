using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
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
            public bool Tile;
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
                    // Nearest neighbour, so the pixel art stays sharp at whole steps.
                    int width = Math.Max(1, (int)Math.Round(original.Width * factor)), height = Math.Max(1, (int)Math.Round(original.Height * factor));
                    int[] src = GetPixels(original);
                    int[] scaled = new int[width * height];
                    for (int y = 0; y < height; y++)
                        for (int x = 0; x < width; x++)
                            scaled[y * width + x] = src[y * original.Height / height * original.Width + x * original.Width / width];
                    image = FromPixels(scaled, width, height);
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
        /// as they are, edges drawn along their length, the centre both ways; the edges and the
        /// centre are stretched or, with <paramref name="tile"/>, repeated. The face is kept:
        /// asking again with the same pieces, size and mode gives the same bitmap, which callers
        /// must not dispose.
        /// </summary>
        public static Bitmap BuildJoinedControl(Bitmap[] images, Size size, bool tile)
        {
            lock (cacheLock)
            {
                JoinedImage joined = joinedCache.GetOrCreateValue(images);
                if (joined.Image != null && joined.Size == size && joined.Tile == tile)
                    return joined.Image;

                int width = Math.Max(1, size.Width), height = Math.Max(1, size.Height);
                int left = images[0].Width, top = images[0].Height;
                int right = images[2].Width, bottom = images[6].Height;
                int[] xs = { 0, Math.Min(left, width), Math.Max(Math.Min(left, width), width - right), width };
                int[] ys = { 0, Math.Min(top, height), Math.Max(Math.Min(top, height), height - bottom), height };
                int[] face = new int[width * height];
                for (int row = 0; row < 3; row++)
                {
                    for (int col = 0; col < 3; col++)
                    {
                        Bitmap piece = images[row * 3 + col];
                        int[] src = GetPixels(piece);
                        int dw = xs[col + 1] - xs[col], dh = ys[row + 1] - ys[row];
                        // Corners keep their pixels; the others map each pixel back into the piece.
                        bool corner = row != 1 && col != 1;
                        for (int y = 0; y < dh; y++)
                        {
                            int sy = corner || tile ? y % piece.Height : y * piece.Height / dh;
                            for (int x = 0; x < dw; x++)
                            {
                                int sx = corner || tile ? x % piece.Width : x * piece.Width / dw;
                                face[(ys[row] + y) * width + xs[col] + x] = src[sy * piece.Width + sx];
                            }
                        }
                    }
                }
                joined.Size = size;
                joined.Tile = tile;
                joined.Image = FromPixels(face, width, height);
                return joined.Image;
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

        /// <summary>
        /// The pixels of <paramref name="r"/>; those outside the image stay transparent.
        /// </summary>
        private static Bitmap Copy(Bitmap image, Rectangle r)
        {
            int width = Math.Max(1, r.Width), height = Math.Max(1, r.Height);
            int[] src = GetPixels(image);
            int[] copy = new int[width * height];
            for (int y = 0; y < r.Height; y++)
                for (int x = 0; x < r.Width; x++)
                    if (r.X + x < image.Width && r.Y + y < image.Height)
                        copy[y * width + x] = src[(r.Y + y) * image.Width + r.X + x];
            return FromPixels(copy, width, height);
        }

        private static int[] GetPixels(Bitmap image)
        {
            int[] pixels = new int[image.Width * image.Height];
            BitmapData data = image.LockBits(new Rectangle(Point.Empty, image.Size), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            for (int y = 0; y < image.Height; y++)
                Marshal.Copy(data.Scan0 + y * data.Stride, pixels, y * image.Width, image.Width);
            image.UnlockBits(data);
            return pixels;
        }

        private static Bitmap FromPixels(int[] pixels, int width, int height)
        {
            Bitmap image = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            BitmapData data = image.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            for (int y = 0; y < height; y++)
                Marshal.Copy(pixels, y * width, data.Scan0 + y * data.Stride, width);
            image.UnlockBits(data);
            return image;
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
