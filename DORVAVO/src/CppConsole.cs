namespace DORVAVO
{
    using System;
    using System.Runtime.InteropServices;


    /// <summary>
    /// The link to the Windows console: its window, a device context for it, and writing cells to it
    /// </summary>
    class CppConsole
    {
        [StructLayout(LayoutKind.Sequential)]
        struct Coord
        {
            public short X, Y;
        }

        [StructLayout(LayoutKind.Sequential)]
        struct SmallRect
        {
            public short Left, Top, Right, Bottom;
        }

        [DllImport("kernel32.dll", ExactSpelling = true)]
        static extern IntPtr GetConsoleWindow();

        [DllImport("kernel32.dll", ExactSpelling = true)]
        static extern IntPtr GetStdHandle(int nStdHandle);

        /// <summary>
        /// With ExactSpelling the W name is the Unicode entry point, matching CharInfo's UTF-16
        /// character.
        /// </summary>
        [DllImport("kernel32.dll", ExactSpelling = true)]
        static extern bool WriteConsoleOutputW(IntPtr hConsoleOutput, CharInfo[] lpBuffer, Coord dwBufferSize, Coord dwBufferCoord, ref SmallRect lpWriteRegion);

        [DllImport("user32.dll")]
        public static extern IntPtr GetDC(IntPtr hWnd);

        /// <summary>
        /// Fetched once, when the class is first used. BitmapDevice takes its device context from
        /// this window.
        /// </summary>
        public static IntPtr handle = GetConsoleWindow();

        IntPtr outputHandle = GetStdHandle(-11); // STD_OUTPUT_HANDLE

        /// <summary>
        /// Writes the whole buffer at the top-left of the console
        /// </summary>
        public void WriteConsoleOutputW(CharInfo[] buffer, short width, short height)
        {
            SmallRect region = new SmallRect() { Left = 0, Top = 0, Right = (short)(width - 1), Bottom = (short)(height - 1) };
            WriteConsoleOutputW(this.outputHandle, buffer, new Coord() { X = width, Y = height }, new Coord() { X = 0, Y = 0 }, ref region);
        }
    }
}
