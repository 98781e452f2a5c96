/*
 * Lets the bitmap device show a coarser frame. Flush samples one pixel per zoomX by zoomY block
 * and blends it by asciiBlend toward the colour of the console cell ColorUtils picks for it. It
 * then fills the whole block with the result in a new buffer. Blend 0 keeps the pixel and 1 gives
 * the cell colour. With zoom 1x1 and no blend, the frame is flushed as drawn.
 */
namespace DORVAVO
{
    using System;
    using System.Drawing;


    /// <summary>
    /// The bitmap device, able to show its frame in blocks of pixels and blended toward what the ASCII device would show
    /// </summary>
    internal class GDIDevice : BitmapDevice
    {
        public bool stochastic = false; // if true, a block shows a random pixel of its own instead of its top-left one
        int zoomX = 1, zoomY = 1;
        double asciiBlend = 0;
        Random random = new Random();

        public void SetZoom(int x, int y)
        {
            zoomX = x;
            zoomY = y;
        }

        public void SetAsciiBlend(double t)
        {
            asciiBlend = t;
        }

        public override void Flush()
        {
            if (zoomX == 1 && zoomY == 1 && asciiBlend == 0)
            {
                base.Flush();
                return;
            }
            byte[] frame = this.buffer;
            byte[] shown = new byte[frame.Length];
            for (int y = 0; y < heightInPx; y += zoomY)
            {
                for (int x = 0; x < widthInPx; x += zoomX)
                {
                    // Edge blocks are clipped: with zoom 3 on a 320 px width, the last block
                    // starts at 318 and is 2 px wide.
                    int blockWidth = Math.Min(zoomX, widthInPx - x), blockHeight = Math.Min(zoomY, heightInPx - y);
                    byte[] pixel = stochastic ? GetPixel(x + random.Next(blockWidth), y + random.Next(blockHeight)) : GetPixel(x, y);
                    CharInfo cell = ColorUtils.ClosestAsciiColor(pixel[0] / 255.0, pixel[1] / 255.0, pixel[2] / 255.0);
                    Color fg = ColorUtils.RGBToColor(cell.Attributes), bg = ColorUtils.RGBToColor((short)(cell.Attributes >> 4));
                    // The shade's index over 4 is the foreground share, so '▒' gives 0.5. This is
                    // the same mix ColorUtils used to choose the cell.
                    double share = ColorUtils.shades.IndexOf(cell.UnicodeChar) / (double)(ColorUtils.shades.Length - 1);
                    byte[] cellColor = { (byte)(bg.B + (fg.B - bg.B) * share), (byte)(bg.G + (fg.G - bg.G) * share), (byte)(bg.R + (fg.R - bg.R) * share) };
                    for (int i = 0; i < 3; ++i)
                    {
                        pixel[i] = (byte)(pixel[i] + (cellColor[i] - pixel[i]) * asciiBlend);
                    }
                    for (int yTall = y; yTall < y + blockHeight; ++yTall)
                    {
                        for (int xWide = x; xWide < x + blockWidth; ++xWide)
                        {
                            Array.Copy(pixel, 0, shown, (xWide + yTall * widthInPx) * pixel.Length, pixel.Length);
                        }
                    }
                }
            }
            // The buffer field is swapped only around base.Flush and then restored, so drawing
            // continues on the unzoomed frame.
            this.buffer = shown;
            base.Flush();
            this.buffer = frame;
        }
    }
}
