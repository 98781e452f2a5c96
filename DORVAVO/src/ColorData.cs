/*
 * Holds one color in three forms, all filled when it is created: four bytes, a
 * System.Drawing.Color, and a console CharInfo chosen by ColorUtils.ClosestAsciiColor. Devices
 * read whichever form they need without converting per pixel. Float and double inputs are taken as
 * 0–1, clamped and scaled by 255.99, while byte inputs are stored as they are.
 */
namespace DORVAVO
{
    using System.Drawing;
    

    /// <summary>
    /// Easy to use color data. Contains a system color, direct color (argb), and a memory specescific struct for writing to memory buffers VERY fast
    /// </summary>
    struct ColorData
    {


        /// <summary>
        /// Each field takes the parameter of the same name. Color.FromArgb takes alpha, red, green,
        /// blue, so field b ends up as color.R and field r as color.B.
        /// </summary>
        public byte a, b, g, r;

        public Color color;

        public CharInfo charInfo;



        public static ColorData FromRgb(byte b, byte g, byte r) => FromArgb(255, b, g, r);
        public static ColorData FromArgb(byte a, byte b, byte g, byte r)
        {
            var color = new ColorData();
            color.a = a;
            color.b = b;
            color.g = g;
            color.r = r;
            color.color = Color.FromArgb(a, b, g, r);

            // The channels are passed as r, g, b scaled to 0–1.
            color.charInfo = ColorUtils.ClosestAsciiColor(r / 255.0f, g / 255.0f, b / 255.0f);
            return color;
        }


        /// <summary>
        /// Float and double overloads without alpha pass 1.0, so the color is fully opaque.
        /// </summary>
        public static ColorData FromRgb(float b, float g, float r) => FromArgb(1.0, b, g, r);
        public static ColorData FromArgb(float a, float b, float g, float r) => FromArgb((double)a, (double)b, (double)g, (double)r);

        public static ColorData FromRgb(double b, double g, double r) => FromArgb(1.0, b, g, r);

        //Clamps double to 0-1 range
        static double Clamp01(double v)
        {
            if(v < 0.0)
            {
                return 0.0;
            }
            
            if (v > 1.0)
            {
                return 1.0;
            }
            return v;
            
        }
        public static ColorData FromArgb(double a, double b, double g, double r)
        {

            var color = new ColorData();
            // 1.0 maps to 255 (255.99 truncated) and 0.5 to 127. Values outside 0–1 are clamped
            // first.
            color.a = (byte)(Clamp01(a) * 255.99f);
            color.b = (byte)(Clamp01(b) * 255.99f);
            color.g = (byte)(Clamp01(g) * 255.99f);
            color.r = (byte)(Clamp01(r) * 255.99f);
            color.color = Color.FromArgb(color.a, color.b, color.g, color.r);
            // Receives the unclamped inputs, not the clamped bytes.
            color.charInfo = ColorUtils.ClosestAsciiColor(r, g, b); //Closest ascii with brightness factored in
            return color;
        }

        /// <summary>
        /// Copies channels by name (R to r, B to b). FromArgb instead sends field b into color.R.
        /// </summary>
        public static ColorData FromColor(Color data)
        {
            var color = new ColorData();
            color.a = data.A;
            color.b = data.B;
            color.g = data.G;
            color.r = data.R;
            color.color = data;          
            color.charInfo = ColorUtils.ClosestAsciiColor(data);
            return color;
        }

        /// <summary>
        /// Integer blend weighted by over.a: under.r 200, over.r 100, over.a 128 gives act 127 and
        /// (25400 + 12800)/255 = 149. The result is always opaque.
        /// </summary>
        public static ColorData AlphaMerge(ColorData under, ColorData over)
        {
            byte act = (byte)(255 - over.a);
            byte red = (byte)((((under.r) * act) + (over.r * over.a)) / 255),
            blue = (byte)(((under.b * act) + (over.b * over.a)) / 255),
            green = (byte)(((under.g * act) + (over.g * over.a)) / 255);
            return FromArgb(255, blue, green, red);
        }
    }
}
