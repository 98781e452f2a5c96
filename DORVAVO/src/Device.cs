/*
 * Abstract drawing surface shared by the console-character and bitmap devices. Both take their
 * pixel size from the active Application. Effects walk IterScreen for points with u,v and draw
 * with DrawPoint, FillRect or DrawImage; Flush presents the frame and ClearBuffer resets it.
 */
namespace DORVAVO
{
    using System.Collections.Generic;
    

    unsafe abstract class Device
    {
        public ushort widthInPx => Application.activeApplication.widthInPx;

        public ushort heightInPx => Application.activeApplication.heightInPx;

        /// <summary>
        /// Set by ASCIIDevice's draws and cleared by its Flush, which skips output while it is
        /// false.
        /// </summary>
        protected bool bufferHasContent;
        public abstract System.Collections.IEnumerable IterScreen();

        public abstract void DrawPoint(ColorData color, int x, int y);

        public abstract void FillRect(ColorData color, int x, int y, int width, int height);

        public abstract void DrawImage(System.Drawing.Bitmap img, int x = 0, int y = 0, int width = 0, int height = 0);

        public abstract void Flush(); //flush changes
        public abstract void ClearBuffer(ColorData backgroundColor);
        public abstract void ClearBuffer();

    }
}
