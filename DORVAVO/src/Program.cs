namespace DORVAVO
{
    using System;
    using System.Windows.Forms;


    class Program
    {
        static void Main(string[] args)
        {
            // Application sizes the window 20 cells (8x12 px) larger than the frame, centred: keep it on the screen
            System.Drawing.Rectangle screen = Screen.PrimaryScreen.Bounds;
            // Dividing and multiplying by 8 rounds down to whole 8 px cells. A 768 px wide screen
            // gives min(640, 608) = 608.
            int width = Math.Min(640, screen.Width - 8 * 20) / 8 * 8;
            int height = Math.Min(480, screen.Height - 12 * 20) / 12 * 12;
            new Application((UInt16)width, (UInt16)height).Start();
        }
    }
}
