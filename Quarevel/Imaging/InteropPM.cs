using System;
using System.Collections.Generic;
using Quarevel.Hdr;
using Quarevel.Imaging.Utils;
using Quarevel.Misc;
using Quarevel.Misc.Exceptions;

namespace Quarevel.Imaging
{
    /// <summary>
    /// The pixel work behind the image display: turning a photo's samples into the 24-bit
    /// Windows bitmap (DIB) that the display paints, whole or at a zoom factor and scroll origin,
    /// with the exposure level applied; the median brightness of bitmaps; and the method of a preset.
    /// Samples are stored as Windows bitmaps store them: rows from the top, each pixel's three
    /// 8-bit samples (display values) in the order blue, green, red.
    /// The DIB rows hold blue, green, red bytes. Colour profiles are not applied: the screens here
    /// tell no profile (an empty display profile name), so the samples are shown as they are.
    /// </summary>
    public static class InteropPM
    {
        /// <summary>
        /// Returns the method of a preset file, or notPresetMethod when the file is not a preset;
        /// values, when given, receive the preset's values by name.
        /// </summary>
        public static int ParseXmp(string xmpFileName, int notPresetMethod, IDictionary<string, string> values)
        {
            try
            {
                return XmpPresetFile.Read(xmpFileName, values);
            }
            catch (XmpSettingsException)
            {
                return notPresetMethod;
            }
        }

        /// <summary>
        /// Converts the whole photo into pixelBuf, a bottom-up DIB: its first row is the photo's
        /// last. origRowStride is the photo's row length, rowStride the DIB's. The samples are
        /// divided by pixelAverageTimesExposure (in linear light), so a level of 0.5 shows the
        /// photo a stop brighter.
        /// </summary>
        public static unsafe void createDibDrawableBitmap(int width, int height, int origRowStride, int rowStride,
            int samplesPerPixel, int bitsPerSample, float pixelAverageTimesExposure,
            byte[,] scalingRatios, float[] exponentsOfTwo, byte[] iccProfile, int profileLen, string displayProfile,
            PBuffer imageBuffer, PBuffer pixelBuf)
        {
            SampleConverter converter = new SampleConverter(pixelAverageTimesExposure, scalingRatios);
            byte* src = (byte*)imageBuffer.Address.ToPointer();
            byte* dst = (byte*)pixelBuf.Address.ToPointer();

            for (int y = 0; y < height; y++)
                converter.ConvertRow(src + (long)y * origRowStride, dst + (long)(height - 1 - y) * rowStride, width);
        }

        /// <summary>
        /// Converts again only the area (left, top, areaWidth, areaHeight, in photo pixels) of a
        /// DIB made by createDibDrawableBitmap, after those samples changed. No exposure level is
        /// given here, so the area is converted at the photo's own level.
        /// </summary>
        public static unsafe void updateDibDrawableBitmap(int width, int height, int origRowStride, int rowStride,
            int samplesPerPixel, int bitsPerSample, int left, int areaWidth, int top, int areaHeight,
            byte[] iccProfile, int profileLen, string displayProfile, PBuffer imageBuffer, PBuffer pixelBuf)
        {
            SampleConverter converter = new SampleConverter(1f, PreCalculated.Instance.ScalingRatios);
            int x0 = Math.Max(0, left), x1 = Math.Min(width, left + areaWidth);
            int y0 = Math.Max(0, top), y1 = Math.Min(height, top + areaHeight);
            if (x1 <= x0)
                return;

            byte* src = (byte*)imageBuffer.Address.ToPointer();
            byte* dst = (byte*)pixelBuf.Address.ToPointer();
            for (int y = y0; y < y1; y++)
                converter.ConvertRow(src + (long)y * origRowStride + (long)x0 * 3,
                    dst + (long)(height - 1 - y) * rowStride + x0 * 3, x1 - x0);
        }

        /// <summary>
        /// Fills pixelBuf, a top-down DIB of drawWidth x drawHeight pixels, with the photo at
        /// factor screen pixels per photo pixel, scrolled so that its first pixel shows the
        /// scaled photo's pixel (toX, toY): DIB pixel (c, r) is photo pixel
        /// ((toX + c) / factor, (toY + r) / factor). Places past the photo's edges are black.
        /// pixelBuf already holds the photo at the same factor scrolled to (fromX, fromY): when
        /// the origin moved, what stays in view is moved within the buffer and only the uncovered
        /// rows and columns are converted; when it did not move, everything is converted.
        /// </summary>
        public static unsafe void CopyScaledBitmapFromBufferOptimized(int drawWidth, int drawHeight,
            int imageWidth, int imageHeight, int dstRowStride, int srcRowStride,
            int samplesPerPixel, int bitsPerSample, int fromX, int fromY, int toX, int toY,
            float factor, float pixelAverageTimesExposure, PBuffer pixelBuf, PBuffer imageBuffer,
            byte[,] scalingRatios, float[] exponentsOfTwo, byte[] iccProfile, int profileLen, string displayProfile)
        {
            // The buffer may be smaller than the drawing area (a control larger than the screen).
            drawWidth = Math.Min(drawWidth, dstRowStride / 3);
            drawHeight = (int)Math.Min(drawHeight, pixelBuf.Length / dstRowStride);
            if (drawWidth <= 0 || drawHeight <= 0)
                return;

            SampleConverter converter = new SampleConverter(pixelAverageTimesExposure, scalingRatios);
            byte* src = (byte*)imageBuffer.Address.ToPointer();
            byte* dst = (byte*)pixelBuf.Address.ToPointer();

            int[] srcColumn = new int[drawWidth];
            for (int c = 0; c < drawWidth; c++)
                srcColumn[c] = PhotoCoordinate(toX + c, factor, imageWidth);

            int dx = toX - fromX, dy = toY - fromY;
            bool moved = dx != 0 || dy != 0;
            // Columns c with c + dx inside the buffer can be taken from the old content.
            int keepFrom = Math.Max(0, -dx), keepTo = Math.Min(drawWidth, drawWidth - dx);

            // Rows are visited so that a row is read before it is overwritten.
            for (int i = 0; i < drawHeight; i++)
            {
                int r = dy >= 0 ? i : drawHeight - 1 - i;
                byte* dstRow = dst + (long)r * dstRowStride;
                int oldRow = r + dy;

                if (moved && oldRow >= 0 && oldRow < drawHeight && keepTo > keepFrom)
                {
                    Buffer.MemoryCopy(dst + (long)oldRow * dstRowStride + (keepFrom + dx) * 3, dstRow + keepFrom * 3,
                        (keepTo - keepFrom) * 3, (keepTo - keepFrom) * 3);
                    ConvertScaledRun(converter, src, srcRowStride, srcColumn, toY + r, factor, imageHeight, dstRow, 0, keepFrom);
                    ConvertScaledRun(converter, src, srcRowStride, srcColumn, toY + r, factor, imageHeight, dstRow, keepTo, drawWidth);
                }
                else
                    ConvertScaledRun(converter, src, srcRowStride, srcColumn, toY + r, factor, imageHeight, dstRow, 0, drawWidth);
            }
        }

        /// <summary>
        /// The photo row or column that the scaled coordinate falls in, or -1 past the photo.
        /// </summary>
        private static int PhotoCoordinate(int scaled, float factor, int size)
        {
            int value = (int)Math.Floor(scaled / factor);
            return (value >= 0 && value < size) ? value : -1;
        }

        private static unsafe void ConvertScaledRun(SampleConverter converter, byte* src, int srcRowStride,
            int[] srcColumn, int scaledRow, float factor, int imageHeight, byte* dstRow, int from, int to)
        {
            int y = PhotoCoordinate(scaledRow, factor, imageHeight);
            byte* srcRow = src + (long)y * srcRowStride;
            for (int c = from; c < to; c++)
            {
                byte* p = dstRow + c * 3;
                if (y < 0 || srcColumn[c] < 0)
                    p[0] = p[1] = p[2] = 0;
                else
                    converter.Convert(srcRow + (long)srcColumn[c] * 3, p);
            }
        }

        /// <summary>
        /// Converts the whole photo into top-down rows of blue, green, red bytes at dst (a 24-bit
        /// bitmap's), dstStride bytes apart, at the light level pixelAverage.
        /// </summary>
        internal static unsafe void ConvertToBitmapRows(int width, int height, int srcStride,
            float pixelAverage, PBuffer imageBuffer, IntPtr dst, int dstStride)
        {
            SampleConverter converter = new SampleConverter(pixelAverage, PreCalculated.Instance.ScalingRatios);
            byte* src = (byte*)imageBuffer.Address.ToPointer();
            for (int y = 0; y < height; y++)
                converter.ConvertRow(src + (long)y * srcStride, (byte*)dst.ToPointer() + (long)y * dstStride, width);
        }

        /// <summary>
        /// Sets median[0] to the median brightness of the one image in buffer (height rows of
        /// stride bytes, samplesPerPixel 8-bit samples a pixel, blue, green, red first):
        /// 0.299 red + 0.587 green + 0.114 blue, 0..255. Its caller passes one 8-bit image.
        /// </summary>
        public static unsafe void ImageMedian(int count, int width, int height, int stride, int samplesPerPixel,
            int bitsPerSample, PBuffer buffer, int[] median)
        {
            int[] histogram = new int[256];
            byte* start = (byte*)buffer.Address.ToPointer();

            for (int y = 0; y < height; y++)
            {
                byte* row = start + (long)y * stride;
                for (int x = 0; x < width; x++)
                {
                    byte* p = row + x * samplesPerPixel;
                    histogram[(114 * p[0] + 587 * p[1] + 299 * p[2] + 500) / 1000]++;
                }
            }

            int half = (width * height + 1) / 2, seen = 0, v = 0;
            while (v < histogram.Length - 1 && (seen += histogram[v]) < half)
                v++;
            median[0] = v;
        }

        /// <summary>
        /// Turns pixels of three 8-bit samples into display bytes at one exposure level.
        /// </summary>
        private unsafe class SampleConverter
        {
            private readonly byte[] table = new byte[256];
            private readonly PreCalculated tables = PreCalculated.Instance;

            public SampleConverter(float pixelAverageTimesExposure, byte[,] scalingRatios)
            {
                // The level divides the light; in whole stops the precalculated rows serve.
                float factor = 1f / pixelAverageTimesExposure;
                double stops = Math.Log(factor, 2);
                int wholeStops = (int)Math.Round(stops);
                int center = scalingRatios == null ? -1 : (scalingRatios.GetLength(0) - 1) / 2;
                bool tabled = Math.Abs(stops - wholeStops) < 1e-4 && center >= 0 && Math.Abs(wholeStops) <= center;

                for (int v = 0; v < 256; v++)
                    table[v] = tabled ? scalingRatios[center + wholeStops, v]
                                      : tables.LinearToByte(tables.ByteToLinear(v) * factor);
            }

            /// <summary>
            /// Writes blue, green, red bytes of the pixel at src to dst.
            /// </summary>
            public void Convert(byte* src, byte* dst)
            {
                dst[0] = table[src[0]];
                dst[1] = table[src[1]];
                dst[2] = table[src[2]];
            }

            public void ConvertRow(byte* src, byte* dst, int width)
            {
                for (int x = 0; x < width; x++)
                    Convert(src + (long)x * 3, dst + x * 3);
            }
        }
    }
}
