/*
 * Draws the seven-letter logo from a 5x5 font, each font pixel a square block on the active
 * device, centred and about three quarters of the screen wide. LogoPachinko calls the static
 * LogoPixel and Placement to put its pegs on the same grid. The look changes only each block's
 * colour, vertical offset or inset. Looks 1 to 3 move with running time, and any other number
 * draws plain white.
 */
using System;
using System.Collections.Generic;

namespace DORVAVO.Effects {
    class LogoGenerator : IEffect {
        public const string TEXT = "DORVAVO";
        private const int LETTER_WIDTH = 5;
        /// <summary>
        /// Each letter takes five columns plus a one-column gap, with no gap after the last letter:
        /// 7 × 6 − 1 = 41.
        /// </summary>
        public const int LOGO_WIDTH = 7 * (LETTER_WIDTH + 1) - 1; // seven letters
        public const int LOGO_HEIGHT = 5;
        private static readonly Dictionary<char, string[]> font = new Dictionary<char, string[]> {
            { 'D', new[] { "####.", "#...#", "#...#", "#...#", "####." } },
            { 'O', new[] { ".###.", "#...#", "#...#", "#...#", ".###." } },
            { 'R', new[] { "####.", "#...#", "####.", "#..#.", "#...#" } },
            { 'V', new[] { "#...#", "#...#", "#...#", ".#.#.", "..#.." } },
            { 'A', new[] { ".###.", "#...#", "#####", "#...#", "#...#" } },
        };
        private int effectNr = 0;

        // true where the logo, letters side by side one column apart, has a pixel
        public static bool LogoPixel(int x, int y) {
            // Every sixth column is a gap, so x = 11 is empty. Points off the 41x5 grid also
            // return false, so callers may pass any coordinate.
            if (x < 0 || y < 0 || x >= LOGO_WIDTH || y >= LOGO_HEIGHT || x % (LETTER_WIDTH + 1) == LETTER_WIDTH) {
                return false;
            }
            // For x = 13, y = 2: letter 13 / 6 = 2 is 'R', and column 13 % 6 = 1 of its row
            // "####." is '#', so the result is true.
            return font[TEXT[x / (LETTER_WIDTH + 1)]][y][x % (LETTER_WIDTH + 1)] == '#';
        }

        // the size of a logo pixel and the logo's top-left corner: centred, three quarters of the screen wide
        public static void Placement(out int block, out int left, out int top) {
            // Integer division: a 320 px wide screen gives 320 * 3 / 4 / 41 = 5 px blocks and left
            // = (320 − 205) / 2 = 57.
            block = Application.WidthInPx() * 3 / 4 / LOGO_WIDTH;
            left = (Application.WidthInPx() - block * LOGO_WIDTH) / 2;
            top = (Application.HeightInPx() - block * LOGO_HEIGHT) / 2;
        }

        public void SetEffect(int effectNumber) {
            effectNr = effectNumber;
        }

        public void Frame() {
            double time = Application.RunningTime();
            Placement(out int block, out int left, out int top);

            for (int y = 0; y < LOGO_HEIGHT; y++) {
                for (int x = 0; x < LOGO_WIDTH; x++) {
                    if (!LogoPixel(x, y)) continue;

                    int offsetY = 0, inset = 0;
                    double[] rgb;
                    if (effectNr == 1) { // rainbow scrolling through the letters
                        rgb = ColorConversions.HSVtoRGB((x * 0.15 + time) % 6.0, 1.0, 1.0);
                    } else if (effectNr == 2) { // letters riding a wave
                        offsetY = (int)(Math.Sin(time * 4.0 + x * 0.4) * block);
                        rgb = new double[] { 1.0, 0.4, 0.1 };
                    } else if (effectNr == 3) { // pulsing pixels
                        // The inset runs from 0 to a third of a block on each side, so with 5 px
                        // blocks it is only ever 0 or 1 px.
                        inset = (int)((Math.Sin(time * 6.0 + y) * 0.5 + 0.5) * block / 3);
                        rgb = new double[] { 0.2, 0.8, 1.0 };
                    } else {
                        rgb = new double[] { 1.0, 1.0, 1.0 };
                    }
                    Application.ActiveDevice().FillRect(ColorData.FromRgb(rgb[0], rgb[1], rgb[2]),
                        left + x * block + inset, top + y * block + offsetY + inset, block - inset * 2, block - inset * 2);
                }
            }
        }

        public void HandleNoteEvent(object sender, string track) {
        }
    }
}
