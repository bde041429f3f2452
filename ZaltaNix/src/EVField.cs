/*
 * Formats the stored float as two-decimal text snapped to thirds or halves, with "+" before
 * positive results; values within 0.001 of a whole number are not snapped.
 */
using System;

namespace ZaltaNix
{
    struct EVField
    {
        public override string ToString()
        {
            // Truncation goes toward zero: for -1.7, i is -1 and f is -0.7, which is negated next.
            float i = (int)value;
            float f = value - i;

            float fMeasuredValue;

            if (f < 0) f = -f;

            fMeasuredValue = value;

            if (Math.Abs(f) > 0.001)
            {
                if (fMeasuredValue < 0) fMeasuredValue = -fMeasuredValue;
                if (i < 0) i = -i;


                // For 2.3, f is 0.3, which is below 0.4, so the result is 2 + 1/3 and prints
                // "+2.33".
                if (f > 0 && f < 1.0f / 6.0f)
                {
                    fMeasuredValue = i;
                }
                else if (f < 1.0f / 2.5f)
                {
                    fMeasuredValue = i + 1.0f / 3.0f;
                }
                else if (f < 3.0f / 5.0f)
                {
                    fMeasuredValue = i + 1.0f / 2.0f;
                }
                else if (f < 5.0f / 6.0f)
                {
                    fMeasuredValue = i + 2.0f / 3.0f;
                }
                else
                {
                    fMeasuredValue = i + 1.0f;
                }

                // This is true only for negative values: -1.7 snaps to 1.67 and then becomes
                // -1.67.
                if (value - i < 0)
                {
                    fMeasuredValue = -fMeasuredValue;
                }
            }

            // Results snapped to zero, such as 0.05, print "0.00" with no sign.
            if (fMeasuredValue > 0.001)
            {
                return "+" + fMeasuredValue.ToString("0.00");
            }

            return fMeasuredValue.ToString("0.00");

        }

        public EVField(float evValue)
        {
            value = evValue;
        }

        public float GetValue()
        {
            return value;
        }

        private float value;

    }

}
