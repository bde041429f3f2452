using System;

namespace Quarevel.Imaging.Utils
{
    /// <summary>
    /// Tables that the conversion of samples to display bytes shares: exposure changes in whole
    /// stops, and the sRGB curve.
    /// </summary>
    public class PreCalculated
    {
        /// <summary>
        /// Rows of ScalingRatios on each side of the unchanged row.
        /// </summary>
        public const int MaxStops = 10;

        private static PreCalculated instance;
        private static readonly object instanceLock = new object();

        private byte[,] scalingRatios;
        private float[] exponentsOfTwo;
        private float[] linearOfByte;
        private byte[] byteOfLinear;

        /// <summary>
        /// Entries of the table that turns linear light 0..1 back into a display byte.
        /// </summary>
        private const int LinearSteps = 16384;

        public static PreCalculated Instance
        {
            get
            {
                lock (instanceLock)
                {
                    if (instance == null)
                        instance = new PreCalculated();
                    return instance;
                }
            }
        }

        private PreCalculated()
        {
            linearOfByte = new float[256];
            for (int v = 0; v < 256; v++)
                linearOfByte[v] = (float)SrgbToLinear(v / 255.0);

            byteOfLinear = new byte[LinearSteps + 1];
            for (int i = 0; i <= LinearSteps; i++)
                byteOfLinear[i] = (byte)Math.Round(255 * LinearToSrgb((double)i / LinearSteps));

            int rows = 2 * MaxStops + 1;
            exponentsOfTwo = new float[rows];
            scalingRatios = new byte[rows, 256];
            for (int s = 0; s < rows; s++)
            {
                exponentsOfTwo[s] = (float)Math.Pow(2, s - MaxStops);
                for (int v = 0; v < 256; v++)
                    scalingRatios[s, v] = LinearToByte(linearOfByte[v] * exponentsOfTwo[s]);
            }
        }

        /// <summary>
        /// Row s, column v: the display byte v after an exposure change of s - MaxStops stops (the
        /// light doubled or halved that often), worked out in linear light. Row MaxStops leaves
        /// every byte as it is.
        /// </summary>
        public byte[,] ScalingRatios
        {
            get { return scalingRatios; }
        }

        /// <summary>
        /// Entry s: 2 to the power s - MaxStops, the factor on linear light of row s of
        /// ScalingRatios.
        /// </summary>
        public float[] ExponentsOfTwo
        {
            get { return exponentsOfTwo; }
        }

        /// <summary>
        /// The linear light 0..1 of a display byte.
        /// </summary>
        internal float ByteToLinear(int value)
        {
            return linearOfByte[value];
        }

        /// <summary>
        /// The display byte of linear light, clipped to 0..1.
        /// </summary>
        internal byte LinearToByte(float linear)
        {
            if (!(linear > 0f))
                return 0;
            if (linear >= 1f)
                return 255;
            return byteOfLinear[(int)(linear * LinearSteps + 0.5f)];
        }

        private static double SrgbToLinear(double v)
        {
            return v <= 0.04045 ? v / 12.92 : Math.Pow((v + 0.055) / 1.055, 2.4);
        }

        private static double LinearToSrgb(double v)
        {
            return v <= 0.0031308 ? v * 12.92 : 1.055 * Math.Pow(v, 1 / 2.4) - 0.055;
        }
    }
}
