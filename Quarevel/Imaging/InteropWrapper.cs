using System;
using System.Drawing;
using Quarevel.Imaging.Utils;
using Quarevel.Misc;

namespace Quarevel.Imaging
{
    /// <summary>
    /// Operations on a photo's samples that give a new buffer (a crop, a quarter turn), and the
    /// guess of the exposures of a bracketed set from the brightness of its photos.
    /// </summary>
    public static class InteropWrapper
    {
        /// <summary>
        /// A new buffer holding the rectangle rect of the photo's samples, rows padded to four
        /// bytes like the photo's own (its RowStride once its Width is rect's).
        /// </summary>
        public static unsafe PBuffer GetCroppedImage(PhotoImage image, Rectangle rect)
        {
            int pixelBytes = image.SamplesPerPixel * image.BitsPerSample / 8;
            int rowStride = PhotoImage.CalcRowStride(rect.Width, image.SamplesPerPixel, image.BitsPerSample);
            PBuffer cropped = MemoryManager.AllocMem(rowStride * rect.Height, true);

            byte* src = (byte*)image.ImageBuffer.Address.ToPointer();
            byte* dst = (byte*)cropped.Address.ToPointer();
            for (int y = 0; y < rect.Height; y++)
                Buffer.MemoryCopy(src + (long)(rect.Y + y) * image.RowStride + (long)rect.X * pixelBytes,
                    dst + (long)y * rowStride, rowStride, rect.Width * pixelBytes);
            return cropped;
        }

        /// <summary>
        /// A new buffer holding the photo's samples turned clockwise by angle, 90 or 270 degrees;
        /// the turned photo is Height pixels wide and Width high, its rows padded to four bytes.
        /// </summary>
        public static unsafe PBuffer GetRotatedLdr(PhotoImage image, int angle)
        {
            if (angle != 90 && angle != 270)
                throw new ArgumentOutOfRangeException("angle", angle, "A photo is turned by 90 or 270 degrees.");

            int width = image.Width, height = image.Height;
            int pixelBytes = image.SamplesPerPixel * image.BitsPerSample / 8;
            int srcStride = image.RowStride;
            int dstStride = PhotoImage.CalcRowStride(height, image.SamplesPerPixel, image.BitsPerSample);
            PBuffer turned = MemoryManager.AllocMem(dstStride * width, true);

            byte* src = (byte*)image.ImageBuffer.Address.ToPointer();
            byte* dst = (byte*)turned.Address.ToPointer();
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    // Turned clockwise, pixel (x, y) goes to column height-1-y of row x; turned
                    // the other way, to column y of row width-1-x.
                    int newX = angle == 90 ? height - 1 - y : y;
                    int newY = angle == 90 ? x : width - 1 - x;
                    byte* s = src + (long)y * srcStride + (long)x * pixelBytes;
                    byte* d = dst + (long)newY * dstStride + (long)newX * pixelBytes;
                    for (int i = 0; i < pixelBytes; i++)
                        d[i] = s[i];
                }
            }
            return turned;
        }

        /// <summary>
        /// Guesses the exposures of count bracketed photos from the median brightness of each
        /// (0..255 display values, medians[i] of photo i). On return medians[t] is the index of
        /// the t-th photo from the darkest to the brightest, and evs[t] its exposure value: a
        /// darker photo has a higher EV, one stop of light less is one EV more. The photo in the
        /// middle of that order (index count / 2) gets middleEV, and the others their distance in
        /// stops from it, worked out in linear light; with roundToThirds each EV is rounded to the
        /// nearest third of a stop, the steps that cameras bracket in.
        /// </summary>
        public static void GuessEV(bool roundToThirds, int count, float middleEV, int[] medians, float[] evs)
        {
            int[] order = new int[count];
            double[] light = new double[count];
            for (int i = 0; i < count; i++)
            {
                order[i] = i;
                // A black or burnt-out median tells nothing about the light beyond it.
                light[i] = PreCalculated.Instance.ByteToLinear(Math.Max(1, Math.Min(254, medians[i])));
            }

            // A stable insertion sort keeps photos of equal brightness in their own order.
            for (int i = 1; i < count; i++)
            {
                int index = order[i], j = i - 1;
                while (j >= 0 && light[order[j]] > light[index])
                {
                    order[j + 1] = order[j];
                    j--;
                }
                order[j + 1] = index;
            }

            if (count == 0)
                return;
            double middleLight = light[order[count / 2]];
            for (int t = 0; t < count; t++)
            {
                double ev = middleEV + Math.Log(middleLight / light[order[t]], 2);
                if (roundToThirds)
                    ev = Math.Round(ev * 3) / 3;
                medians[t] = order[t];
                evs[t] = (float)ev;
            }
        }
    }
}
