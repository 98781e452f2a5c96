/*
 * Converts between RGB and HSV with hue measured in sixths of the circle (0 up to 6) instead of
 * degrees. Value is the largest channel, so channels keep whatever scale the caller uses.
 */
namespace DORVAVO
{
    using System;
    

    internal static class ColorConversions
    {
        /// <summary>
        /// For r=1, g=0.5, b=0: max 1, delta 1, s=1, and r is max, so h = 0.5 (30°). Grays,
        /// including all zeros, return h=0 and s=0 before any division by delta or max.
        /// </summary>
        public static double[] RGBtoHSV(double r, double g, double b)
        {
            double min = Math.Min(Math.Min(r, g), b);
            double max = Math.Max(Math.Max(r, g), b);
            double delta = max - min;
            double v = max;
            double h, s;
            if (delta != 0.0)
            {
                s = delta / max;
            }

            else
            {
                s = 0.0;
                h = 0.0;
                return new double[3] { h, s, v };
            }
            if (r == max)
            {
                // Between yellow & magenta
                h = (g - b) / delta;
            }
            else if (g == max)
            {
                // Between cyan & yellow
                h = 2.0 + (b - r) / delta;
            }
            else
            {
                // Between magenta & cyan
                h = 4.0 + (r - g) / delta;
            }


            // Brings a negative hue into range: r=1, g=0, b=0.5 gives -0.5, which becomes 5.5.
            if (h < 0)
            {
                h += 6.0;
            }


            return new double[3] { h, s, v };
        }

        /// <summary>
        /// Integer part of h picks the sector and the fraction interpolates within it. h=0.5, s=1,
        /// v=1 gives i=0, f=0.5, p=0, t=0.5, so it returns (1, 0.5, 0), the inverse of the RGBtoHSV
        /// example. Zero saturation returns gray.
        /// </summary>
        public static double[] HSVtoRGB(double h, double s, double v)
        {
            if (s == 0.0)
                return new double[3] { v, v, v };

            int i = (int)h;
            double f = h - i;
            double p = v * (1.0 - s);
            double q = v * (1.0 - s * f);
            double t = v * (1.0 - s * (1.0 - f));


            switch (i)
            {
                case 0:
                    return new double[3] { v, t, p };
                case 1:
                    return new double[3] { q, v, p };
                case 2:
                    return new double[3] { p, v, t };
                case 3:
                    return new double[3] { p, q, v };
                case 4:
                    return new double[3] { t, p, v };
                // Covers sector 5 and any other integer part, such as h of 6 or more.
                default:
                    return new double[3] { v, p, q };
            }
        }
    }
}
