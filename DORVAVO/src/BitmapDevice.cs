/*
 * Keeps a 32-bit ARGB bitmap the size of the logical pixel area along with a byte copy of its
 * pixels, four bytes per pixel. Draw calls blend colors into the byte array. Flush copies the
 * array into the bitmap and paints it at (0,0) on the device context of CppConsole.handle through
 * a GDI+ Graphics. Pixel offsets are (x + y*width)*4, which matches the locked rows because 32-bit
 * rows need no padding.
 */
namespace DORVAVO
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Drawing;
    using System.Drawing.Imaging;
    

    /// <summary>
    /// Constructs an image and draws it to the console window
    /// </summary>
    internal class BitmapDevice : DORVAVO.Device
    {
        Bitmap imageWriter;

        protected byte[] buffer;
        Rectangle bitsRect;
        byte bytesPerPixel = 4;

        Graphics graphics;

        /// <summary>
        /// Locks the new bitmap once to size the array from Stride*Height and to copy its starting
        /// pixels. It also creates the Graphics once, with speed-first quality settings.
        /// </summary>
        public BitmapDevice()
        {
            imageWriter = new Bitmap(this.widthInPx, this.heightInPx, PixelFormat.Format32bppArgb);

            bitsRect = new Rectangle(0, 0, this.widthInPx, this.heightInPx);
            var data = imageWriter.LockBits(bitsRect, ImageLockMode.ReadWrite, imageWriter.PixelFormat);

            int bytes = data.Stride * data.Height;
            this.buffer = new byte[bytes];

            System.Runtime.InteropServices.Marshal.Copy(data.Scan0, this.buffer, 0, bytes);

            imageWriter.UnlockBits(data);

            IntPtr hdc = CppConsole.GetDC(CppConsole.handle);
            graphics = Graphics.FromHdc(hdc);
            graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighSpeed;
            graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighSpeed;
            graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighSpeed;
            graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.Low;


        }

        /// <summary>
        /// Copies the whole byte array into the locked bitmap bits, so the bitmap matches every
        /// draw made so far.
        /// </summary>
        public void FlushToImage()
        {
            var data = imageWriter.LockBits(bitsRect, ImageLockMode.ReadWrite, imageWriter.PixelFormat);

            System.Runtime.InteropServices.Marshal.Copy(this.buffer, 0, data.Scan0, this.buffer.Length);

            imageWriter.UnlockBits(data);
            
        }
        /// <summary>
        /// Returns a new four-byte copy of one pixel: (2,1) on a 320-wide surface starts at (2 +
        /// 320)*4 = 1288. There is no bounds check, so indexes outside the array throw.
        /// </summary>
        public byte[] GetPixel(int x, int y)
        {
            byte[] pixel = new byte[this.bytesPerPixel];
            int ptrOffset = (x + y * imageWriter.Width) * this.bytesPerPixel;
            for (int i = 0; i < bytesPerPixel; ++i)
            {
                pixel[i] = this.buffer[i+ptrOffset];
            }
            return pixel;
        }
        /// <summary>
        /// Unlike the ASCII device, copies and repaints on every call whether or not anything was
        /// drawn.
        /// </summary>
        public override void Flush()
        {
            FlushToImage();
            graphics.DrawImage(imageWriter, 0, 0);
        }

        /// <summary>
        /// Yields every pixel row by row, with u = x/width and v = y/height, both in [0,1).
        /// </summary>
        public override System.Collections.IEnumerable IterScreen()
        {
            for (int heightPx = 0; heightPx < this.heightInPx; ++heightPx)
            {
                double v = (double)heightPx / this.heightInPx;
                for (int widthPx = 0; widthPx < this.widthInPx; ++widthPx)
                {
                    double u = (double)widthPx / this.widthInPx;
                    yield return new ScreenPoint<int>() { x = widthPx, y = heightPx, u = u, v = v };
                }
            }
        }


        /// <summary>
        /// Clamps to 0–255, then truncates: 254.7 becomes 254.
        /// </summary>
        private byte ClampColor(double color)
        {
            if (color < 0.0)
            {
                return 0;
            }
            if (color > 255.0)
            {
                return 255;
            }
            return (byte)color;
        }



        /// <summary>
        /// Goes through FillRect, so a partly transparent color blends over the old frame instead
        /// of replacing it.
        /// </summary>
        public override void ClearBuffer(ColorData color)
        {
            FillRect(color, 0, 0, widthInPx, heightInPx);
        }

        public override void ClearBuffer()
        {
            ColorData color = ColorData.FromRgb(0, 0, 0);
            FillRect(color, 0, 0, widthInPx, heightInPx);
        }

        /// <summary>
        /// No clipping is done: the rectangle must lie inside the surface. A column past the width
        /// spills into the next row, and an offset past the array throws.
        /// </summary>
        public override void FillRect(ColorData color, int x, int y, int width, int height)
        {
            for (int yTall = 0; yTall < height; ++yTall)
            {
                for (int xWide = 0; xWide < width; ++xWide)
                {
                    int memPtr = (xWide + x + (yTall+y) * imageWriter.Width) * bytesPerPixel;
                    // Dividing by 255.9999 keeps the weight just under 1. With alpha 128 the
                    // weight is about 0.5, so foreground 200 over background 100 gives 150.
                    double alpha = color.a / 255.9999;
                    this.buffer[memPtr] = ClampColor((color.r - this.buffer[memPtr]) * alpha + this.buffer[memPtr]); //`FG * A + BG * (1-A)`
                    this.buffer[memPtr + 1] = ClampColor((color.g - this.buffer[memPtr + 1]) * alpha + this.buffer[memPtr + 1]);
                    this.buffer[memPtr+2] = ClampColor((color.b - this.buffer[memPtr + 2]) * alpha + this.buffer[memPtr + 2]);
                    this.buffer[memPtr + 3] = 255; //Unknown why, but alpha section of pixel is `r` instead of `a` when set with (this.buffer[memPtr] = red)
                }
            }
        }

        /// <summary>
        /// Same blend and opaque alpha byte as FillRect, for a single pixel, also without bounds
        /// checks.
        /// </summary>
        public override void DrawPoint(ColorData color, int x, int y)
        {
            int memPtr = (x + y * imageWriter.Width) * bytesPerPixel;
            double alpha = color.a / 255.9999;
            this.buffer[memPtr] = ClampColor((color.r - this.buffer[memPtr]) * alpha + this.buffer[memPtr]); //`FG * A + BG * (1-A)`
            this.buffer[memPtr + 1] = ClampColor((color.g - this.buffer[memPtr + 1]) * alpha + this.buffer[memPtr + 1]);
            this.buffer[memPtr + 2] = ClampColor((color.b - this.buffer[memPtr + 2]) * alpha + this.buffer[memPtr + 2]);
            this.buffer[memPtr + 3] = 255; //Unknown why, but alpha section of pixel is `r` instead of `a` when set with (this.buffer[memPtr] = red)
        }

        public override void DrawImage(Bitmap img, int x = 0, int y = 0, int width = 0, int height = 0)
        {
            return;
        }

    }
}
