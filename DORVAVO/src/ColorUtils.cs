namespace DORVAVO
{
    using System.Drawing;


    /// <summary>
    /// Converts between colours and the console's 16 colours. A cell shows a shade character: that share of its foreground over its background
    /// </summary>
    static class ColorUtils
    {
        /// <summary>
        /// A shade's index is the share of the cell covered by the foreground: 0, 1/4, 1/2, 3/4, 1.
        /// </summary>
        public const string shades = " ░▒▓█";

        /// <summary>
        /// Indexed by the four-bit console colour number, so an attribute nibble selects its RGB
        /// value directly.
        /// </summary>
        static readonly Color[] consoleColors =
        {
            Color.FromArgb(0, 0, 0), Color.FromArgb(0, 0, 128), Color.FromArgb(0, 128, 0), Color.FromArgb(0, 128, 128),
            Color.FromArgb(128, 0, 0), Color.FromArgb(128, 0, 128), Color.FromArgb(128, 128, 0), Color.FromArgb(192, 192, 192),
            Color.FromArgb(128, 128, 128), Color.FromArgb(0, 0, 255), Color.FromArgb(0, 255, 0), Color.FromArgb(0, 255, 255),
            Color.FromArgb(255, 0, 0), Color.FromArgb(255, 0, 255), Color.FromArgb(255, 255, 0), Color.FromArgb(255, 255, 255)
        };

        const int levels = 16; // per channel in the table
        /// <summary>
        /// Built once, when the type is first used: 4096 entries, each trying 5 * 16 * 16 = 1280
        /// cells, about 5.2 million trials.
        /// </summary>
        static readonly CharInfo[] closestTable = BuildTable();

        static CharInfo[] BuildTable()
        {
            var table = new CharInfo[levels * levels * levels];
            for (int i = 0; i < table.Length; ++i)
            {
                // The index is (rLevel * 16 + gLevel) * 16 + bLevel, and each level is scaled by
                // 255 / 15 = 17. Example: 273 is levels 1, 1, 1, so 17, 17, 17.
                double r = i / (levels * levels) * 255.0 / (levels - 1), g = i / levels % levels * 255.0 / (levels - 1), b = i % levels * 255.0 / (levels - 1);
                double best = double.MaxValue;
                for (int shade = shades.Length - 1; shade >= 0; --shade) // on a tie the foreground carries the colour
                {
                    for (int fg = 0; fg < 16; ++fg)
                    {
                        for (int bg = 0; bg < 16; ++bg)
                        {
                            // Shade 2 gives share 0.5, an even mix of foreground and background.
                            double share = shade / (double)(shades.Length - 1);
                            double dr = consoleColors[bg].R + (consoleColors[fg].R - consoleColors[bg].R) * share - r;
                            double dg = consoleColors[bg].G + (consoleColors[fg].G - consoleColors[bg].G) * share - g;
                            double db = consoleColors[bg].B + (consoleColors[fg].B - consoleColors[bg].B) * share - b;
                            // The strict comparison keeps the first cell found among equally close
                            // ones.
                            if (dr * dr + dg * dg + db * db < best)
                            {
                                best = dr * dr + dg * dg + db * db;
                                // Foreground goes in the low nibble, background in the high one.
                                table[i] = new CharInfo() { UnicodeChar = shades[shade], Attributes = (short)(fg | bg << 4) };
                            }
                        }
                    }
                }
            }
            return table;
        }

        /// <summary>
        /// Maps 0 to 1 onto the nearest of the 16 levels; 0.5 gives 7.5 + 0.5, so 8. Values outside
        /// the range clamp to the end levels.
        /// </summary>
        static int Level(double v)
        {
            if (v <= 0.0)
            {
                return 0;
            }
            if (v >= 1.0)
            {
                return levels - 1;
            }
            return (int)(v * (levels - 1) + 0.5);
        }

        /// <summary>
        /// The cell that shows a colour best. Blue comes first and red last, as ColorData hands them on
        /// </summary>
        public static CharInfo ClosestAsciiColor(double b, double g, double r) => closestTable[(Level(r) * levels + Level(g)) * levels + Level(b)];

        /// <summary>
        /// Bytes become 0 to 1, as the double overload expects.
        /// </summary>
        public static CharInfo ClosestAsciiColor(Color color) => ClosestAsciiColor(color.B / 255.0, color.G / 255.0, color.R / 255.0);

        /// <summary>
        /// The colour of the attributes' foreground
        /// </summary>
        public static Color RGBToColor(short attributes) => consoleColors[attributes & 0x0F];
    }
}
