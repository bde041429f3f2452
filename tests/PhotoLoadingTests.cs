/*
 * Tests loading photos and the native drawing routines on files the tests write themselves: JPEGs
 * with a hand-built EXIF block, a big-endian TIFF, and lossless BMP gradients whose pixel values
 * show which photo pixel a result came from. Each instance makes its own temporary folder, and
 * Dispose deletes it. Loaded photos go into InteropPM and InteropWrapper calls, whose output
 * buffers DibPixel reads byte by byte. The preview test waits for the control's asynchronous
 * reports by polling with sleeps.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using Quarevel.Imaging;
using Quarevel.Imaging.Processing;
using Quarevel.Imaging.Utils;
using Quarevel.Misc;
using Quarevel.Misc.Exceptions;
using Xunit;
using ZaltaNix;

public class PhotoLoadingTests : IDisposable
{
    private readonly string folder = Path.Combine(Path.GetTempPath(), "PhotoLoadingTests-" + Guid.NewGuid().ToString("N"));

    public PhotoLoadingTests()
    {
        Directory.CreateDirectory(folder);
    }

    public void Dispose()
    {
        Directory.Delete(folder, true);
    }

    /// <summary>
    /// A JPEG of one grey level, with an EXIF block (exposure time 1/timeDenominator, f/8, iso,
    /// orientation) in big- or little-endian order, as cameras write either.
    /// </summary>
    internal string Jpeg(string name, int width, int height, int grey, int timeDenominator, int orientation, bool bigEndian, int iso = 100)
    {
        byte[] jpeg;
        // The picture is saved to memory as a plain JPEG, and the EXIF segment is spliced in after
        // its start marker below.
        using (Bitmap bitmap = Picture(width, height, (x, y) => Color.FromArgb(grey, grey, grey)))
        using (MemoryStream stream = new MemoryStream())
        {
            bitmap.Save(stream, ImageFormat.Jpeg);
            jpeg = stream.ToArray();
        }

        // TIFF header: the byte order mark, then the number 42 written in that order.
        List<byte> tiff = new List<byte>(bigEndian ? new byte[] { 0x4D, 0x4D, 0, 42 } : new byte[] { 0x49, 0x49, 42, 0 });
        // Writes value in bytes bytes in the chosen order; big-endian puts the high byte first, so
        // put(8, 4) gives 0, 0, 0, 8.
        Action<int, int> put = (value, bytes) =>
        {
            for (int i = 0; i < bytes; i++)
                tiff.Add((byte)(value >> (8 * (bigEndian ? bytes - 1 - i : i))));
        };
        // One 12-byte IFD entry with a count of 1: tag, type, count, then a 4-byte value field,
        // where a SHORT (type 3) is written in the first two bytes and padded with zeros.
        Action<int, int, int> entry = (tag, type, value) =>
        {
            put(tag, 2); put(type, 2); put(1, 4);
            if (type == 3) { put(value, 2); put(0, 2); } else put(value, 4);
        };
        // Offsets from the TIFF header: the EXIF IFD follows the 8-byte header, IFD0's count, its
        // two entries and its next-IFD link (38); the rational data follows the EXIF IFD's count,
        // three entries and link (80).
        const int exifIfd = 8 + 2 + 2 * 12 + 4, data = exifIfd + 2 + 3 * 12 + 4;
        put(8, 4);
        // IFD0 holds the orientation and the pointer to the EXIF IFD, then 0 for no further IFD.
        put(2, 2); entry(0x0112, 3, orientation); entry(0x8769, 4, exifIfd); put(0, 4);
        // The EXIF IFD holds exposure time and f-number as RATIONALs (type 5) pointing at data and
        // data + 8, and the ISO as a SHORT.
        put(3, 2); entry(0x829A, 5, data); entry(0x829D, 5, data + 8); entry(0x8827, 3, iso); put(0, 4);
        // The two rationals: 1 / timeDenominator, then 8 / 1 for f/8.
        put(1, 4); put(timeDenominator, 4); put(8, 4); put(1, 4);

        // Start-of-image marker, then an APP1 marker whose length counts its own 2 bytes, the
        // 6-byte identifier and the TIFF block.
        List<byte> file = new List<byte> { 0xFF, 0xD8, 0xFF, 0xE1, (byte)((tiff.Count + 8) >> 8), (byte)(tiff.Count + 8) };
        file.AddRange(new byte[] { 0x45, 0x78, 0x69, 0x66, 0, 0 });
        file.AddRange(tiff);
        // The saved JPEG's own start marker (its first two bytes) is skipped, since the file
        // already begins with one.
        for (int i = 2; i < jpeg.Length; i++)
            file.Add(jpeg[i]);
        string path = Path.Combine(folder, name);
        File.WriteAllBytes(path, file.ToArray());
        return path;
    }

    /// <summary>
    /// A big-endian ("MM") TIFF of one grey level, uncompressed, with an orientation.
    /// </summary>
    private string BigEndianTiff(string name, int width, int height, int grey, int orientation)
    {
        // One short each: width, height, bits, compression, photometric (grey), strip offset,
        // orientation, samples, strip bytes.
        int[] tags = { 256, 257, 258, 259, 262, 273, 274, 277, 279 };
        // Every value is written as a 16-bit SHORT, so each, including width * height, must stay
        // below 65536; the strip offset 122 is just past the header, the entry count, the nine
        // entries and the next-IFD link.
        int[] values = { width, height, 8, 1, 1, 8 + 2 + 9 * 12 + 4, orientation, 1, width * height };
        List<byte> tiff = new List<byte> { 0x4D, 0x4D, 0, 42, 0, 0, 0, 8, 0, 9 };
        for (int i = 0; i < tags.Length; i++)
            tiff.AddRange(new byte[] { (byte)(tags[i] >> 8), (byte)tags[i], 0, 3, 0, 0, 0, 1, (byte)(values[i] >> 8), (byte)values[i], 0, 0 });
        // Next-IFD offset 0 ends the directory, and the pixel strip follows at offset 122.
        tiff.AddRange(new byte[4]);
        for (int i = 0; i < width * height; i++)
            tiff.Add((byte)grey);
        string path = Path.Combine(folder, name);
        File.WriteAllBytes(path, tiff.ToArray());
        return path;
    }

    private static Bitmap Picture(int width, int height, Func<int, int, Color> color)
    {
        Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);
        for (int y = 0; y < height; y++)
            for (int x = 0; x < width; x++)
                bitmap.SetPixel(x, y, color(x, y));
        return bitmap;
    }

    /// <summary>
    /// A lossless BMP photo whose pixel (x, y) is red 10x, green 10y, blue 7, read back.
    /// </summary>
    private PhotoImage GradientPhoto(int width, int height)
    {
        // BMP keeps the exact values; 10 * x and 10 * y must not exceed 255, so width and height
        // stay at 26 or less. Every call writes to the same file name.
        string path = Path.Combine(folder, "gradient.bmp");
        using (Bitmap bitmap = Picture(width, height, (x, y) => Color.FromArgb(10 * x, 10 * y, 7)))
            bitmap.Save(path, ImageFormat.Bmp);
        ImageLoader loader = new ImageLoader();
        loader.LoadInputPhotos(new[] { path });
        return loader.OutputPhoto;
    }

    /// <summary>
    /// The first six EXIF values, laid out as the loader test asserts: exposure numerator and
    /// denominator, aperture numerator and denominator, EV in thousandths, and ISO.
    /// </summary>
    private static int[] ExposureSlots(PhotoImage photo)
    {
        int[] slots = new int[6];
        Array.Copy(photo.ExifBuffer, slots, 6);
        return slots;
    }

    private static unsafe Color DibPixel(PBuffer dib, int rowStride, int row, int column)
    {
        // Bytes are stored blue, green, red, three per pixel, with rowStride bytes per row
        // including padding.
        byte* p = (byte*)dib.Address.ToPointer() + row * rowStride + column * 3;
        return Color.FromArgb(p[2], p[1], p[0]);
    }

    [Fact]
    public void LoaderTurnsJpegsIntoPhotosWithSizesSamplesAndExif()
    {
        string[] files =
        {
            Jpeg("dark.jpg", 40, 30, 60, 500, 1, false),
            Jpeg("middle.jpg", 40, 30, 120, 125, 6, true),
            Jpeg("bright.jpg", 40, 30, 200, 30, 1, false)
        };
        ImageLoader loader = new ImageLoader();
        loader.LoadInputPhotos(files);
        // Set after loading and before CheckIntegrity.
        loader.isThumbnail = true;
        loader.CheckIntegrity();

        PhotoImage[] photos = loader.OutputPhotos;
        Assert.Equal(3, photos.Length);
        Assert.Same(photos[0], loader.OutputPhoto);
        Assert.Equal(new Size(40, 30), photos[1].Size);
        // 40 pixels times 3 bytes gives 120, with no padding needed.
        Assert.Equal(120, photos[1].RowStride);
        Assert.True(photos[1].HasBuffer && photos[1].IsLdr && !photos[1].IsRaw && photos[1].IsHorizontal);
        using (Bitmap bitmap = photos[1].GetAsBitmap())
            Assert.InRange(bitmap.GetPixel(20, 15).G, 117, 123);
        // With true, the bitmap follows orientation 6 and comes out turned: 30 x 40.
        using (Bitmap upright = photos[1].GetAsBitmap(true))
            Assert.Equal(new Size(30, 40), upright.Size);

        // 1/125 s at f/8 and ISO 100: log2(64 * 125) = 12.966 EV.
        Assert.Equal(new[] { 1, 125, 8, 1, 12966, 100 }, ExposureSlots(photos[1]));
        Assert.Equal(6, photos[1].Flip);
        // The dark file was written with 1/500 s.
        Assert.Equal(500, photos[0].ExifBuffer[1]);
        Assert.Equal(EExposureInfo.InfoFine, loader.ExifMissing());

        // A big-endian TIFF's orientation is read too.
        ImageLoader tiff = new ImageLoader();
        tiff.LoadInputPhotos(new[] { BigEndianTiff("turned.tif", 40, 30, 120, 6) });
        Assert.Equal(6, tiff.OutputPhoto.Flip);
    }

    [Fact]
    public void MissingUnreadableAndRawFilesAreRefused()
    {
        string text = Path.Combine(folder, "notes.jpg");
        File.WriteAllText(text, "not a picture");
        string raw = Path.Combine(folder, "photo.nef");
        File.WriteAllText(raw, "raw");

        // A missing file, a text file named as a JPEG, and a raw file, each loaded after a valid
        // JPEG.
        foreach (string file in new[] { Path.Combine(folder, "missing.jpg"), text, raw })
        {
            ImageLoader loader = new ImageLoader();
            CantOpenImageException ex = Assert.Throws<CantOpenImageException>(
                () => loader.LoadInputPhotos(new[] { Jpeg("fine.jpg", 8, 8, 100, 60, 1, false), file }));
            // The exception names the file that failed, and the valid photo loaded before it isn't
            // kept.
            Assert.Equal(file, ex.FileName);
            Assert.Empty(loader.OutputPhotos);
        }
    }

    [Fact]
    public void WholeDibIsBottomUpWithPaddedRowsAndExposureInStops()
    {
        PhotoImage photo = GradientPhoto(5, 3);
        int rowStride = QuarevelLib.CalcRowStride(photo.Width, photo.SamplesPerPixel);
        // 5 pixels times 3 bytes is 15, padded to the next multiple of 4: 16.
        Assert.Equal(16, rowStride);

        using (PBuffer dib = MemoryManager.AllocOptimal(rowStride * photo.Height, true))
        {
            InteropPM.createDibDrawableBitmap(photo.Width, photo.Height, photo.RowStride, rowStride, 3, 8,
                photo.PixelAverage * 1f, PreCalculated.Instance.ScalingRatios, null, photo.IccProfile, photo.ProfileLen, "",
                photo.ImageBuffer, dib);
            // The DIB's first row is the photo's last (y = 2).
            Assert.Equal(Color.FromArgb(40, 20, 7), DibPixel(dib, rowStride, 0, 4));
            // Row 2 is the photo's first row (y = 0), and column 1 there is (10, 0, 7).
            Assert.Equal(Color.FromArgb(10, 0, 7), DibPixel(dib, rowStride, 2, 1));

            // Half the level shows the photo a stop brighter: twice the light of sRGB 40 is 58.
            InteropPM.createDibDrawableBitmap(photo.Width, photo.Height, photo.RowStride, rowStride, 3, 8,
                photo.PixelAverage * 0.5f, PreCalculated.Instance.ScalingRatios, null, null, 0, "", photo.ImageBuffer, dib);
            Assert.Equal(58, DibPixel(dib, rowStride, 0, 4).R);
        }
    }

    [Fact]
    public void ScaledDibShowsThePhotoAtFactorAndOriginAndKeepsItWhenMoved()
    {
        PhotoImage photo = GradientPhoto(6, 5);
        // 8 pixels times 3 bytes gives the stride 24, already a multiple of 4.
        const int drawWidth = 8, drawHeight = 6, stride = 24;
        Action<PBuffer, int, int, int, int> copy = (buffer, fromX, fromY, toX, toY) =>
            InteropPM.CopyScaledBitmapFromBufferOptimized(drawWidth, drawHeight, photo.Width, photo.Height, stride,
                photo.RowStride, 3, 8, fromX, fromY, toX, toY, 2f, photo.PixelAverage,
                buffer, photo.ImageBuffer, PreCalculated.Instance.ScalingRatios, null, null, 0, "");

        using (PBuffer moved = MemoryManager.AllocOptimal(stride * drawHeight, true))
        using (PBuffer whole = MemoryManager.AllocOptimal(stride * drawHeight, true))
        {
            copy(whole, 3, 2, 3, 2);
            // At factor 2 from origin (3, 2), DIB pixel (c, r) is photo pixel ((3 + c) / 2, (2 + r) / 2).
            Assert.Equal(Color.FromArgb(10, 10, 7), DibPixel(whole, stride, 0, 0));
            // Row 1, column 1 is photo pixel ((3 + 1) / 2, (2 + 1) / 2) = (2, 1), that is (20, 10,
            // 7).
            Assert.Equal(Color.FromArgb(20, 10, 7), DibPixel(whole, stride, 1, 1));
            // Row 5, column 7 is photo pixel (5, 3), that is (50, 30, 7).
            Assert.Equal(Color.FromArgb(50, 30, 7), DibPixel(whole, stride, 5, 7));
            // Past the photo's bottom edge (row (6 + 4) / 2 = 5) it is black.
            copy(whole, 3, 6, 3, 6);
            // From origin (3, 6), row 3, column 5 is photo pixel (4, 4).
            Assert.Equal(Color.FromArgb(40, 40, 7), DibPixel(whole, stride, 3, 5));
            Assert.Equal(Color.FromArgb(0, 0, 0), DibPixel(whole, stride, 4, 0));

            // Moving keeps what stays in view and converts the rest, in either direction.
            copy(moved, 0, 0, 0, 0);
            int[][] moves = { new[] { 0, 0, 3, 0 }, new[] { 3, 0, 3, 4 }, new[] { 3, 4, 1, 1 } };
            foreach (int[] move in moves)
            {
                copy(moved, move[0], move[1], move[2], move[3]);
                // A fresh full draw at the move's target origin is the reference that every moved
                // pixel is compared with.
                copy(whole, move[2], move[3], move[2], move[3]);
                for (int r = 0; r < drawHeight; r++)
                    for (int c = 0; c < drawWidth; c++)
                        Assert.Equal(DibPixel(whole, stride, r, c), DibPixel(moved, stride, r, c));
            }
        }
    }

    [Fact]
    public void CropTurnAndSharedReferencesKeepTheSamplesRight()
    {
        PhotoImage photo = GradientPhoto(5, 3);

        PhotoImage turned = new PhotoImage(photo);
        // The turned photo gets the rotated samples, and its size is swapped to match, 3 x 5.
        turned.ImageBuffer = InteropWrapper.GetRotatedLdr(turned, 90);
        turned.Size = new Size(turned.Height, turned.Width);
        using (Bitmap bitmap = turned.GetAsBitmap())
            Assert.Equal(Color.FromArgb(10, 20, 7), bitmap.GetPixel(0, 1));

        // A second reference taken before the crop; after the first one is disposed, it holds the
        // cropped buffer.
        PhotoImage reference = photo.GetNewRef();
        PBuffer cropped = InteropWrapper.GetCroppedImage(photo, new Rectangle(3, 1, 2, 2));
        photo.Width = photo.Height = 2;
        photo.ImageBuffer = cropped;
        photo.Dispose();
        Assert.Same(cropped, reference.ImageBuffer);
        using (Bitmap bitmap = reference.GetAsBitmap())
            Assert.Equal(Color.FromArgb(40, 20, 7), bitmap.GetPixel(1, 1));
        reference.Dispose();
        Assert.False(reference.HasBuffer);
    }

    [Fact]
    public void PreviewControlShowsAJpegAndReportsItsPropertiesButNotAnUnreadableFile()
    {
        using (Form form = new Form())
        {
            ImagePreviewControl preview = new ImagePreviewControl();
            preview.BackColor = Color.FromArgb(0, 0, 80);
            form.Controls.Add(preview);
            List<ImageInfo> reported = new List<ImageInfo>();
            preview.ImagePropertiesChanged += reported.Add;

            // Loaded before the form is shown, as a program fills a form.
            preview.LoadImage(Jpeg("preview.jpg", 40, 30, 200, 125, 1, false));
            // Polls for up to 4 seconds without pumping messages, so the report must arrive before
            // the form is shown and without the message loop running.
            for (int i = 0; i < 200 && reported.Count == 0; i++)
                System.Threading.Thread.Sleep(20);
            Assert.Single(reported);
            form.Show();
            Assert.Equal(new Size(40, 30), reported[0].Size);
            // 1/125 s, as written into the EXIF block.
            Assert.Equal(0.008f, reported[0].ExposureTime, 5);
            Assert.Equal(100, reported[0].Iso);
            using (Bitmap shown = SkinnedControlTests.Draw(preview))
            {
                Assert.InRange(shown.GetPixel(20, 15).G, 195, 205);
                // (60, 60) lies outside the 40 x 30 picture, so it shows the background blue of
                // 80.
                Assert.Equal(80, shown.GetPixel(60, 60).B);
            }

            string text = Path.Combine(folder, "broken.jpg");
            File.WriteAllText(text, "not a picture");
            preview.LoadImage(text);
            // About a second of pumping, giving an unreadable file time to be reported if it ever
            // were.
            for (int i = 0; i < 50; i++)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
            Assert.Single(reported);
            using (Bitmap shown = SkinnedControlTests.Draw(preview))
            {
                // The earlier picture is gone too: the spot where it was drawn now shows only the
                // background.
                Assert.Equal(Color.FromArgb(0, 0, 80), shown.GetPixel(20, 15));
            }
        }
    }
}
