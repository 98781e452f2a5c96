/*
 * Keeps a grid of console character cells, each a CharInfo, sized by dividing the application's
 * pixel bounds by the cell size. Effects draw in pixel coordinates, and each draw is mapped onto
 * the cell that contains it. Any draw sets bufferHasContent, and Flush writes the whole grid
 * through CppConsole only when that flag is set, then clears it. A cell stores the precomputed
 * charInfo of a ColorData, and partly transparent colors are blended with the color decoded from
 * the cell beneath. Field initializers read Application.activeApplication, so an Application must
 * exist before construction.
 */
namespace DORVAVO
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    

    /// <summary>
    /// Allows for writing special characters to the console
    /// </summary>
    internal class ASCIIDevice : DORVAVO.Device
    {

        /// <summary>
        /// Cell counts come from integer division, so pixels left over past the last whole cell are
        /// dropped: bounds 640x480 with 8x12 cells give an 80x40 grid. The buffer is stored row by
        /// row and starts black.
        /// </summary>
        public ASCIIDevice()
        {
            this.cellWidth = Application.BufferCellWidth();
            this.cellHeight = Application.BufferCellHeight();
            this.widthInChrs = (short)(Application.WidthBoundsPx() / this.cellWidth);
            this.heightInChrs = (short)(Application.HeightBoundsPx() / this.cellHeight);
            this.cppDraw = new CppConsole();
            this.buffer = new CharInfo[this.widthInChrs * this.heightInChrs];
            this.ClearBuffer();
        }

        /// <summary>
        /// Every cell gets the same charInfo. bufferHasContent is left unchanged, so clearing alone
        /// does not make Flush write anything.
        /// </summary>
        public override void ClearBuffer(ColorData color)
        {
            for (int i = 0; i < this.buffer.Length; ++i)
            {
                this.buffer[i] = color.charInfo;
            }
        }
        public override void ClearBuffer()
        {
           ColorData color = ColorData.FromRgb(0, 0, 0);
           ClearBuffer(color);
        }
        /// <summary>
        /// The write is skipped when nothing was drawn since the last flush, so a frame with no
        /// draw calls costs no console output.
        /// </summary>
        public override void Flush()
        {
            if (this.bufferHasContent) 
            {
                this.cppDraw.WriteConsoleOutputW(this.buffer, this.widthInChrs, this.heightInChrs);
                this.bufferHasContent = false;
            }
            
        }

        
        /// <summary>
        /// Returns min when value is below it and max when value is above it. The bounds are
        /// inclusive.
        /// </summary>
        int Clamp(int value, int min, int max)
        {

            if (value < min)
            {
                return min;
            }
            
            if (value > max)
            {
                return max;
            }
            return value;
        }

        /// <summary>
        /// Walks the logical pixel area (WidthInPx/HeightInPx, not the window bounds) one cell at a
        /// time and yields the top-left pixel of each cell, with u and v as fractions of the width
        /// and height.
        /// </summary>
        public override System.Collections.IEnumerable IterScreen()
        {
            // The bound subtracts cellHeight-1 so only whole cells are yielded: with height 100
            // and 12-pixel cells, y runs 0,12,…,84 (8 rows), because 96 is not below 89.
            for (int heightPx = 0; heightPx < Application.HeightInPx() - (this.cellHeight - 1); heightPx += this.cellHeight)
            {
                double v = heightPx / (double)Application.HeightInPx();
                for (int widthPx = 0; widthPx < Application.WidthInPx() - (this.cellWidth - 1); widthPx += this.cellWidth)
                {
                    double u = widthPx / (double)Application.WidthInPx();
                    yield return new ScreenPoint<int>() { x = widthPx, y = heightPx, u = u, v = v };
                }
            }
        }

        /// <summary>
        /// Takes pixel coordinates, subtracts the device offset, and drops points with a negative
        /// coordinate.
        /// </summary>
        public override void DrawPoint(ColorData color, int x, int y)
        {
            x -= this.offsetX;
            y -= this.offsetY;
            if (x < 0 || y < 0)
            {
                return;
            }
            this.bufferHasContent = true;
            // When the global scale is above 1, the point is drawn as a one-cell FillRect, which
            // multiplies by the scale itself. For example, point (3,2) at scale 2 becomes a 16x24
            // rectangle at (6,4) and paints cells (0..1, 0..1).
            if (this.scaleX > 1 || this.scaleY > 1)
            {
                this.FillRect(color, x, y, this.cellWidth, this.cellHeight); return;
            }
            // Index is column plus row times the grid width: x=20, y=30 with 8x12 cells and 80
            // columns gives 2 + 2*80 = 162.
            int xOffset = x / this.cellWidth, yOffset = Math.Max(0, (y / this.cellHeight) * this.widthInChrs);
            // An index past the end of the buffer throws, and the empty catch swallows it, so such
            // points are dropped.
            try { this.buffer[yOffset + xOffset] = color.charInfo; }
            catch { }
        }

        /// <summary>
        /// Scales the rectangle first, then applies the offset, then clips the left and top edges
        /// by shrinking the size. For example, x=-4 and width 20 become x=0 and width 16.
        /// Rectangles that end up empty are ignored.
        /// </summary>
        public override void FillRect(ColorData color, int x, int y, int width, int height)
        {
            x *= this.scaleX; y *= this.scaleY; width *= this.scaleX; height *= this.scaleY;

            x -= this.offsetX;
            y -= this.offsetY;
            if (x < 0)
            {
                width += x;
                x = 0;
            }
            if (y < 0)
            {
                height += y;
                y = 0;
            }

            if (width <= 0 || height <= 0)
            {
                return;
            }
            this.bufferHasContent = true;
            // Any rectangle covers at least one cell in each direction, so shapes smaller than a
            // cell still paint the cell holding their corner.
            int cellsWide = Math.Max(width / this.cellWidth, 1);
            int cellsTall = Math.Max(height / this.cellHeight,1);

            // The end cell is clamped to the grid size and never falls below the start cell, so a
            // rectangle that starts past the grid's edge paints no cells.
            int xEnd = Clamp(x / this.cellWidth + cellsWide, x / this.cellWidth, this.widthInChrs),
                yEnd = Clamp(y / this.cellHeight + cellsTall, y / this.cellHeight, this.heightInChrs);
            for (int yTall = y / this.cellHeight; yTall < yEnd; ++yTall)
            {
                for (int xWide = x / this.cellWidth; xWide < xEnd; ++xWide)
                {
                    // With alpha below 255, the existing cell's attributes are turned back into a
                    // Color and mixed with the new color, weighted by alpha/255. An alpha of 255
                    // just overwrites the cell.
                    if (color.a < 255)
                    {
                        Color underColor = ColorUtils.RGBToColor(this.buffer[xWide + yTall * this.widthInChrs].Attributes);
                        double alpha = color.a / 255.0;
                        ColorData blended = ColorData.FromRgb((byte)(underColor.R * (1.0 - alpha) + color.b * alpha), // b holds red, as in ColorData.FromArgb
                            (byte)(underColor.G * (1.0 - alpha) + color.g * alpha),
                            (byte)(underColor.B * (1.0 - alpha) + color.r * alpha));
                        this.buffer[xWide + yTall * this.widthInChrs] = blended.charInfo;
                    }
                    else
                    {
                        this.buffer[xWide + yTall * this.widthInChrs] = color.charInfo;
                    }

                }


            }
        }


        /// <summary>
        /// Fits the image into a width x height box at (x,y) and maps each screen pixel to a source
        /// pixel by the size ratio. With the default width or height of 0 the loops run zero times,
        /// so nothing is drawn.
        /// </summary>
        public override unsafe void DrawImage(Bitmap img, int x = 0, int y = 0, int width = 0, int height = 0)
        {
            // Get the points this image should fit in. 
            int xOffset = x, yOffset = y;
            // The box is cut to what remains of the logical screen past the start point.
            int xNext = Math.Min(width, this.widthInPx - xOffset), yNext = Math.Min(height, this.heightInPx - yOffset);

            // Get the proper step direction and loop order
            double xStep = img.Width / (double)xNext;
            double yStep = img.Height / (double)yNext;

            bool HasAlpha = false;
            //hasAlpha
            if (HasAlpha)
            {
                //Lock img, use unsafe pointers from loop (its faster)

                var data = img.LockBits(new Rectangle(0, 0, img.Width, img.Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

                byte blue = 255, green = 255, red = 255, alpha = 255;

                for (int yItr = 0; yItr < data.Height; ++yItr)
                {
                    // row = Scan0 + y * Stride 
                    byte* row = (byte*)data.Scan0 + ((yItr) * data.Stride);

                    for (int xItr = 0; xItr < data.Width; ++xItr)
                    {
                        blue = *(row + xItr * 4 + 0);

                        green = *(row + xItr * 4 + 1);

                        red = *(row + xItr * 4 + 2);

                        alpha = *(row + xItr * 4 + 3);
                        ColorData color = ColorData.FromArgb(alpha, red, green, blue);
                        DrawPoint(color, x + xItr, y + yItr);
                    }
                }
                img.UnlockBits(data);
                return;

            }
            // A pixel is sampled only when its column is a multiple of cellWidth or its row a
            // multiple of cellHeight. With 8x12 cells, (3,0) is drawn and (3,5) is not. Several
            // samples can fall in one cell, and the last one wins.
            for (int yItr = 0; yItr < yNext; ++yItr)
            {
                for (int xItr = 0; xItr < xNext; ++xItr) //For each point on the screen
                {
                    if (xItr % this.cellWidth == 0 || yItr % this.cellHeight == 0)
                    {
                        int newX = xOffset + xItr, newY = yOffset + yItr;

                        // Source position is the screen offset times the step, truncated: an image
                        // 160 wide drawn 80 wide has step 2, so xItr 10 reads source x 20.
                        int xSeed = (int)(xItr * xStep), ySeed = (int)(yItr * yStep);

                        Color imgCol = img.GetPixel(xSeed, ySeed);
                        // Keeps alpha and green, but passes the source blue where FromArgb expects
                        // red and the source red where it expects blue, before converting to
                        // ColorData.
                        imgCol = Color.FromArgb(imgCol.A, imgCol.B, imgCol.G, imgCol.R); //shit not matching up with the right colors. unknown why this fixes it tho

                        DrawPoint(ColorData.FromColor(imgCol), newX, newY);
                    }
                }

            }
        }


        /// <summary>
        /// Grid size in character cells. The buffer holds widthInChrs*heightInChrs entries.
        /// </summary>
        short widthInChrs, heightInChrs;
        CppConsole cppDraw;
        CharInfo[] buffer;

        /// <summary>
        /// Pixel size of one console cell, read from the Application at construction.
        /// </summary>
        int cellWidth, cellHeight;
        int offsetX = 0, offsetY = 0;
        /// <summary>
        /// Copied once when the device is built, so later changes to the Application's global scale
        /// do not reach this device.
        /// </summary>
        int scaleX = Application.activeApplication.globalScaleX, scaleY = Application.activeApplication.globalScaleY;
    }
}
