using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Threading;
using Quarevel.Misc;
using Quarevel.Misc.Exceptions;

namespace Quarevel.Imaging
{
    /// <summary>
    /// A photo read from its file: its samples in an unmanaged buffer, rows from the top, each
    /// pixel blue, green, red (as Windows bitmaps store them), rows padded to four bytes; its size,
    /// its EXIF exposure values and orientation, and its colour profile. JPEG, PNG, TIFF and BMP
    /// files are read by System.Drawing (EXIF from the image's property items); photos read here
    /// have 3 samples of 8 bits per pixel. Raw camera files are known by their extension and
    /// refused (CantOpenImageException): no decoder for them runs here beside System.Drawing.
    /// GetNewRef hands out another reference to the same photo: all references share its state,
    /// and its samples are freed when the last reference is disposed.
    /// </summary>
    public class PhotoImage : IDisposable
    {
        /// <summary>
        /// Slots of ExifBuffer: 0 and 1 the exposure time as numerator and denominator (seconds),
        /// 2 and 3 the f-number as numerator and denominator, 4 the exposure value in thousandths
        /// (see ExposureValue), 5 the ISO speed. The other slots are not used.
        /// </summary>
        public const int ExifSlots = 60;

        private static readonly string[] rawExtensions =
        {
            ".3fr", ".ari", ".arw", ".bay", ".cr2", ".cr3", ".crw", ".dcr", ".dng", ".erf", ".fff",
            ".iiq", ".k25", ".kdc", ".mef", ".mos", ".mrw", ".nef", ".nrw", ".orf", ".pef", ".raf",
            ".raw", ".rw2", ".rwl", ".sr2", ".srf", ".srw", ".x3f"
        };

        private const int PropertyExposureTime = 0x829A;
        private const int PropertyFNumber = 0x829D;
        private const int PropertyIso = 0x8827;
        private const int PropertyOrientation = 0x0112;
        private const int PropertyIccProfile = 0x8773;
        private const int PropertyThumbnailData = 0x501B;

        /// <summary>
        /// The state that every reference of one photo shares.
        /// </summary>
        private class SharedPhoto
        {
            public int References = 1;
            public string FileName;
            public int Width;
            public int Height;
            public int SamplesPerPixel = 3;
            public int BitsPerSample = 8;
            public float PixelAverage = 1f;
            public PBuffer ImageBuffer;
            public int[] ExifBuffer = new int[ExifSlots];
            public int Flip = 1;
            public byte[] IccProfile;
            public int ProfileLen;
            public PhotoImageInfo Info = new PhotoImageInfo();
            public bool UseOptimalBuffer;
        }

        private SharedPhoto shared;
        private bool disposed;

        /// <summary>
        /// A photo of the file fileName, not read yet: SetFileInfo reads its size and EXIF,
        /// LoadBuffer its samples too.
        /// </summary>
        public PhotoImage(string fileName)
        {
            shared = new SharedPhoto();
            shared.FileName = fileName;
        }

        /// <summary>
        /// An independent copy of source: its file name, size, EXIF values, profile and samples.
        /// </summary>
        public PhotoImage(PhotoImage source)
        {
            SharedPhoto from = source.shared;
            shared = new SharedPhoto();
            shared.FileName = from.FileName;
            shared.Width = from.Width;
            shared.Height = from.Height;
            shared.SamplesPerPixel = from.SamplesPerPixel;
            shared.BitsPerSample = from.BitsPerSample;
            shared.PixelAverage = from.PixelAverage;
            shared.ExifBuffer = from.ExifBuffer == null ? null : (int[])from.ExifBuffer.Clone();
            shared.Flip = from.Flip;
            shared.IccProfile = from.IccProfile;
            shared.ProfileLen = from.ProfileLen;
            shared.Info = from.Info.GetCopy();
            shared.UseOptimalBuffer = from.UseOptimalBuffer;

            if (from.ImageBuffer != null)
            {
                PBuffer copy = AllocSamples(from.ImageBuffer.Length);
                CopyBuffer(copy, from.ImageBuffer);
                shared.ImageBuffer = copy;
            }
        }

        private PhotoImage(SharedPhoto shared)
        {
            this.shared = shared;
        }

        #region Properties

        public string FileName
        {
            get { return shared.FileName; }
            set { shared.FileName = value; }
        }

        public string ShortFileName
        {
            get { return Path.GetFileName(shared.FileName); }
        }

        public int Width
        {
            get { return shared.Width; }
            set { shared.Width = value; }
        }

        public int Height
        {
            get { return shared.Height; }
            set { shared.Height = value; }
        }

        public Size Size
        {
            get { return new Size(shared.Width, shared.Height); }
            set
            {
                shared.Width = value.Width;
                shared.Height = value.Height;
            }
        }

        public int SamplesPerPixel
        {
            get { return shared.SamplesPerPixel; }
        }

        public int BitsPerSample
        {
            get { return shared.BitsPerSample; }
        }

        /// <summary>
        /// The bytes of one row of samples, padded to four.
        /// </summary>
        public int RowStride
        {
            get { return CalcRowStride(shared.Width, shared.SamplesPerPixel, shared.BitsPerSample); }
        }

        /// <summary>
        /// The samples; setting another buffer frees the one held before.
        /// </summary>
        public PBuffer ImageBuffer
        {
            get { return shared.ImageBuffer; }
            set
            {
                if (shared.ImageBuffer != null && shared.ImageBuffer != value)
                    shared.ImageBuffer.Dispose();
                shared.ImageBuffer = value;
            }
        }

        public bool HasBuffer
        {
            get { return shared.ImageBuffer != null; }
        }

        /// <summary>
        /// The EXIF exposure values (slots: see ExifSlots); all zero when the file has none.
        /// </summary>
        public int[] ExifBuffer
        {
            get { return shared.ExifBuffer; }
            set { shared.ExifBuffer = value; }
        }

        /// <summary>
        /// The EXIF orientation, 1 to 8: how the stored pixels are to be turned or mirrored to be
        /// upright (6: turned 90 degrees clockwise, 8: 270); 1 when the file tells none.
        /// </summary>
        public int Flip
        {
            get { return shared.Flip; }
        }

        /// <summary>
        /// The ICC colour profile of the file; empty when the default (sRGB) is meant, null when
        /// not known yet.
        /// </summary>
        public byte[] IccProfile
        {
            get { return shared.IccProfile; }
            set { shared.IccProfile = value; }
        }

        public int ProfileLen
        {
            get { return shared.ProfileLen; }
            set { shared.ProfileLen = value; }
        }

        public PhotoImageInfo Info
        {
            get { return shared.Info; }
        }

        public bool IsRaw
        {
            get { return IsRawFileName(shared.FileName); }
        }

        public bool IsHdr
        {
            get { return shared.BitsPerSample == 32; }
        }

        public bool IsLdr
        {
            get { return !IsHdr; }
        }

        public bool IsHorizontal
        {
            get { return shared.Width >= shared.Height; }
        }

        /// <summary>
        /// The light level (linear, 1 = white) that the display divides the samples by, before the
        /// display's own exposure level: 1 for samples that are display values, which all photos
        /// read here have.
        /// </summary>
        public float PixelAverage
        {
            get { return shared.PixelAverage; }
        }

        /// <summary>
        /// When set, the samples are read into buffers of MemoryManager.AllocOptimal.
        /// </summary>
        internal bool UseOptimalBuffer
        {
            get { return shared.UseOptimalBuffer; }
            set { shared.UseOptimalBuffer = value; }
        }

        #endregion

        /// <summary>
        /// The bytes of one row of width pixels, padded to four.
        /// </summary>
        internal static int CalcRowStride(int width, int samplesPerPixel, int bitsPerSample)
        {
            return QuarevelLib.CalcRowStride(width * bitsPerSample / 8, samplesPerPixel);
        }

        internal static bool IsRawFileName(string fileName)
        {
            string extension = Path.GetExtension(fileName ?? "").ToLowerInvariant();
            return Array.IndexOf(rawExtensions, extension) >= 0;
        }

        /// <summary>
        /// The exposure value at ISO 100 of an exposure time t (seconds), f-number N and ISO:
        /// log2(N * N / t) - log2(ISO / 100), in thousandths. A darker exposure has a higher
        /// value. Without an exposure time it is 0; a missing f-number counts as 1 and a missing
        /// ISO as 100, which leaves the differences within a bracketed set right.
        /// </summary>
        public static int ExposureValue(int[] exif)
        {
            if (exif[0] <= 0 || exif[1] <= 0)
                return 0;
            double time = (double)exif[0] / exif[1];
            double fNumber = (exif[2] > 0 && exif[3] > 0) ? (double)exif[2] / exif[3] : 1;
            double iso = exif[5] > 0 ? exif[5] : 100;
            return (int)Math.Round(1000 * (Math.Log(fNumber * fNumber / time, 2) - Math.Log(iso / 100, 2)));
        }

        #region Reading

        /// <summary>
        /// Reads the file's size, EXIF values, orientation and colour profile, not its samples.
        /// A missing file or one that isn't a readable image raises CantOpenImageException.
        /// </summary>
        public void SetFileInfo()
        {
            Read(false);
        }

        /// <summary>
        /// Reads the file's samples (with its size, EXIF values and profile).
        /// </summary>
        public void LoadBuffer()
        {
            Read(true);
        }

        private void Read(bool samples)
        {
            string fileName = shared.FileName;
            if (!File.Exists(fileName))
                throw new CantOpenImageException(fileName, "the file doesn't exist.");

            if (IsRaw)
                throw new CantOpenImageException(fileName, "raw camera files can't be decoded here.");

            try
            {
                ReadWithSystemDrawing(samples);
            }
            catch (CantOpenImageException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new CantOpenImageException(fileName, "it is not an image that can be read.", ex);
            }
        }

        private void ReadWithSystemDrawing(bool samples)
        {
            // Mono's System.Drawing gives the EXIF property items only of an image read from a file
            // name, not from a stream.
            using (Image image = Image.FromFile(shared.FileName))
            {
                int[] exif = new int[ExifSlots];
                int flip = 1;
                byte[] icc = null;
                bool bigEndian = PropertyValuesBigEndian(shared.FileName);

                foreach (PropertyItem item in image.PropertyItems)
                {
                    if (item.Value == null)
                        continue;
                    switch (item.Id)
                    {
                        case PropertyExposureTime:
                            ReadRational(item, bigEndian, exif, 0);
                            break;
                        case PropertyFNumber:
                            ReadRational(item, bigEndian, exif, 2);
                            break;
                        case PropertyIso:
                            exif[5] = ReadShort(item, bigEndian);
                            break;
                        case PropertyOrientation:
                            flip = ReadShort(item, bigEndian);
                            break;
                        case PropertyIccProfile:
                            icc = item.Value;
                            break;
                    }
                }
                exif[4] = ExposureValue(exif);
                SetFileFacts(image.Width, image.Height, exif, flip, icc, new PhotoImageInfo());

                if (samples)
                {
                    using (Bitmap bitmap = new Bitmap(image.Width, image.Height, PixelFormat.Format24bppRgb))
                    {
                        using (Graphics g = Graphics.FromImage(bitmap))
                        {
                            g.Clear(Color.Black);
                            g.DrawImage(image, new Rectangle(0, 0, image.Width, image.Height));
                        }
                        SetSamplesFromBitmap(bitmap);
                    }
                }
            }
        }

        /// <summary>
        /// Sets what a reader found in the file.
        /// </summary>
        internal void SetFileFacts(int width, int height, int[] exif, int flip, byte[] icc, PhotoImageInfo info)
        {
            shared.Width = width;
            shared.Height = height;
            shared.SamplesPerPixel = 3;
            shared.BitsPerSample = 8;
            shared.PixelAverage = 1f;
            shared.ExifBuffer = exif;
            shared.Flip = flip >= 1 && flip <= 8 ? flip : 1;
            shared.IccProfile = icc;
            shared.ProfileLen = icc == null ? 0 : icc.Length;
            shared.Info = info;
        }

        /// <summary>
        /// Takes the samples of rows of blue, green, red bytes (srcStride bytes apart) as the
        /// photo's buffer.
        /// </summary>
        internal unsafe void SetSamples(byte* src, int srcStride)
        {
            int rowStride = RowStride;
            PBuffer buffer = AllocSamples((long)rowStride * shared.Height);
            byte* dst = (byte*)buffer.Address.ToPointer();
            for (int y = 0; y < shared.Height; y++)
                Buffer.MemoryCopy(src + (long)y * srcStride, dst + (long)y * rowStride, rowStride, shared.Width * 3);
            ImageBuffer = buffer;
        }

        private unsafe void SetSamplesFromBitmap(Bitmap bitmap)
        {
            BitmapData data = bitmap.LockBits(new Rectangle(Point.Empty, bitmap.Size), ImageLockMode.ReadOnly,
                PixelFormat.Format24bppRgb);
            try
            {
                SetSamples((byte*)data.Scan0.ToPointer(), data.Stride);
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
        }

        private PBuffer AllocSamples(long size)
        {
            return shared.UseOptimalBuffer ? MemoryManager.AllocOptimal((int)size, false) : MemoryManager.AllocMem((int)size, false);
        }

        private static unsafe void CopyBuffer(PBuffer dst, PBuffer src)
        {
            Buffer.MemoryCopy(src.Address.ToPointer(), dst.Address.ToPointer(), dst.Length, src.Length);
        }

        /// <summary>
        /// Mono's System.Drawing (libgdiplus) hands a JPEG's property values over in the byte order
        /// of its EXIF block, where Windows' GDI+ always gives them little-endian; a TIFF's it gives
        /// little-endian too. This tells the order of a JPEG's EXIF segment.
        /// </summary>
        private static bool PropertyValuesBigEndian(string fileName)
        {
            if (Type.GetType("Mono.Runtime") == null)
                return false;

            byte[] head = new byte[65536];
            int length;
            using (FileStream stream = File.OpenRead(fileName))
                length = stream.Read(head, 0, head.Length);

            if (length < 4 || head[0] != 0xFF || head[1] != 0xD8)
                return false;

            int pos = 2;
            while (pos + 12 <= length && head[pos] == 0xFF && head[pos + 1] != 0xDA)
            {
                int segmentLength = (head[pos + 2] << 8) | head[pos + 3];
                if (head[pos + 1] == 0xE1 && Encoding.ASCII.GetString(head, pos + 4, 4) == "Exif")
                    return head[pos + 10] == 'M';
                pos += 2 + segmentLength;
            }
            return false;
        }

        private static int ReadShort(PropertyItem item, bool bigEndian)
        {
            if (item.Value.Length < 2)
                return 0;
            return bigEndian ? (item.Value[0] << 8) | item.Value[1] : item.Value[0] | (item.Value[1] << 8);
        }

        private static void ReadRational(PropertyItem item, bool bigEndian, int[] exif, int slot)
        {
            if (item.Value.Length < 8)
                return;
            exif[slot] = ReadInt(item.Value, 0, bigEndian);
            exif[slot + 1] = ReadInt(item.Value, 4, bigEndian);
        }

        private static int ReadInt(byte[] value, int offset, bool bigEndian)
        {
            if (bigEndian)
                return (value[offset] << 24) | (value[offset + 1] << 16) | (value[offset + 2] << 8) | value[offset + 3];
            return value[offset] | (value[offset + 1] << 8) | (value[offset + 2] << 16) | (value[offset + 3] << 24);
        }

        #endregion

        #region Derived images

        /// <summary>
        /// The size that the photo's preview takes: the photo fitted, in its proportions, into
        /// maxImageWidth x photoSizeUI pixels, never larger than the photo itself.
        /// </summary>
        public Size GetPreviewSize(int maxImageWidth, int photoSizeUI)
        {
            float scale = Math.Min(1f, Math.Min((float)maxImageWidth / shared.Width, (float)photoSizeUI / shared.Height));
            return new Size(Math.Max(1, (int)Math.Round(shared.Width * scale)),
                            Math.Max(1, (int)Math.Round(shared.Height * scale)));
        }

        /// <summary>
        /// Resamples the samples to size: each new pixel is the average of the photo pixels that
        /// it covers when shrinking, the nearest photo pixel when growing.
        /// </summary>
        public unsafe void Resize(Size size)
        {
            int width = shared.Width, height = shared.Height;
            int spp = shared.SamplesPerPixel;
            int srcStride = RowStride;
            int dstStride = CalcRowStride(size.Width, spp, shared.BitsPerSample);
            PBuffer resized = AllocSamples((long)dstStride * size.Height);

            byte* src = (byte*)shared.ImageBuffer.Address.ToPointer();
            byte* dst = (byte*)resized.Address.ToPointer();
            double[] sums = new double[spp];

            for (int y = 0; y < size.Height; y++)
            {
                int y0 = (int)((long)y * height / size.Height);
                int y1 = Math.Max(y0 + 1, (int)((long)(y + 1) * height / size.Height));
                for (int x = 0; x < size.Width; x++)
                {
                    int x0 = (int)((long)x * width / size.Width);
                    int x1 = Math.Max(x0 + 1, (int)((long)(x + 1) * width / size.Width));
                    Array.Clear(sums, 0, spp);
                    for (int sy = y0; sy < y1; sy++)
                        for (int sx = x0; sx < x1; sx++)
                            for (int s = 0; s < spp; s++)
                                sums[s] += src[(long)sy * srcStride + (long)sx * spp + s];

                    int count = (y1 - y0) * (x1 - x0);
                    byte* p = dst + (long)y * dstStride + (long)x * spp;
                    for (int s = 0; s < spp; s++)
                        p[s] = (byte)(sums[s] / count + 0.5);
                }
            }

            shared.Width = size.Width;
            shared.Height = size.Height;
            ImageBuffer = resized;
        }

        /// <summary>
        /// The small preview that the file carries (the EXIF thumbnail of a JPEG, the embedded
        /// preview of a raw file) as a photo with the same file name and EXIF values; null when
        /// the file has none.
        /// </summary>
        public PhotoImage GetThumbnailImage()
        {
            byte[] data = null;
            try
            {
                using (Image image = Image.FromFile(shared.FileName))
                {
                    if (Array.IndexOf(image.PropertyIdList, PropertyThumbnailData) >= 0)
                        data = image.GetPropertyItem(PropertyThumbnailData).Value;
                }
                if (data == null || data.Length == 0)
                    return null;

                PhotoImage thumbnail = new PhotoImage(shared.FileName);
                using (MemoryStream stream = new MemoryStream(data))
                using (Bitmap bitmap = new Bitmap(stream))
                using (Bitmap bitmap24 = new Bitmap(bitmap.Width, bitmap.Height, PixelFormat.Format24bppRgb))
                {
                    using (Graphics g = Graphics.FromImage(bitmap24))
                        g.DrawImage(bitmap, new Rectangle(0, 0, bitmap.Width, bitmap.Height));
                    thumbnail.SetFileFacts(bitmap.Width, bitmap.Height, (int[])shared.ExifBuffer.Clone(),
                        shared.Flip, shared.IccProfile, shared.Info.GetCopy());
                    thumbnail.SetSamplesFromBitmap(bitmap24);
                }
                return thumbnail;
            }
            catch (Exception ex)
            {
                Quarevel.Utils.MiscUtils.TraceMsg("No thumbnail in {0}: {1}", shared.FileName, ex.Message);
                return null;
            }
        }

        /// <summary>
        /// The photo as a 24-bit bitmap, as stored (not turned upright).
        /// </summary>
        public Bitmap GetAsBitmap()
        {
            return GetAsBitmap(false);
        }

        /// <summary>
        /// The photo as a 24-bit bitmap; when upright is set, turned and mirrored as its EXIF
        /// orientation (Flip) says.
        /// </summary>
        public unsafe Bitmap GetAsBitmap(bool upright)
        {
            Bitmap bitmap = new Bitmap(shared.Width, shared.Height, PixelFormat.Format24bppRgb);
            BitmapData data = bitmap.LockBits(new Rectangle(Point.Empty, bitmap.Size), ImageLockMode.WriteOnly,
                PixelFormat.Format24bppRgb);
            try
            {
                InteropPM.ConvertToBitmapRows(shared.Width, shared.Height, RowStride,
                    shared.PixelAverage, shared.ImageBuffer, data.Scan0, data.Stride);
            }
            finally
            {
                bitmap.UnlockBits(data);
            }

            if (upright)
                bitmap.RotateFlip(OrientationTurn(shared.Flip));
            return bitmap;
        }

        private static RotateFlipType OrientationTurn(int flip)
        {
            switch (flip)
            {
                case 2: return RotateFlipType.RotateNoneFlipX;
                case 3: return RotateFlipType.Rotate180FlipNone;
                case 4: return RotateFlipType.RotateNoneFlipY;
                case 5: return RotateFlipType.Rotate90FlipX;
                case 6: return RotateFlipType.Rotate90FlipNone;
                case 7: return RotateFlipType.Rotate270FlipX;
                case 8: return RotateFlipType.Rotate270FlipNone;
                default: return RotateFlipType.RotateNoneFlipNone;
            }
        }

        #endregion

        /// <summary>
        /// Marks the photo's profile as the default one (sRGB), an empty profile.
        /// </summary>
        public void SetDefaultColorProfile()
        {
            shared.IccProfile = new byte[0];
            shared.ProfileLen = 0;
        }

        /// <summary>
        /// Another reference to this photo, sharing its state and samples; each reference is
        /// disposed on its own.
        /// </summary>
        public PhotoImage GetNewRef()
        {
            Interlocked.Increment(ref shared.References);
            return new PhotoImage(shared);
        }

        /// <summary>
        /// Drops this reference; the samples are freed with the last one.
        /// </summary>
        public void Dispose()
        {
            if (disposed)
                return;
            disposed = true;
            if (Interlocked.Decrement(ref shared.References) == 0 && shared.ImageBuffer != null)
            {
                shared.ImageBuffer.Dispose();
                shared.ImageBuffer = null;
            }
        }

        public string GetDebugDump()
        {
            return string.Format("{0}: {1}x{2}, {3} samples of {4} bits, row {5} bytes, buffer {6}, flip {7}, " +
                "exif [{8}], profile {9} bytes, references {10}",
                shared.FileName, shared.Width, shared.Height, shared.SamplesPerPixel, shared.BitsPerSample, RowStride,
                shared.ImageBuffer == null ? "none" : shared.ImageBuffer.Length + " bytes", shared.Flip,
                shared.ExifBuffer == null ? "" : string.Join(",", Array.ConvertAll(shared.ExifBuffer, v => v.ToString()), 0, 6),
                shared.ProfileLen, shared.References);
        }

        /// <summary>
        /// The file's name, as lists show the photo.
        /// </summary>
        public override string ToString()
        {
            return ShortFileName;
        }
    }
}
