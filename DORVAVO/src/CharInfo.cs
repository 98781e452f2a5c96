namespace DORVAVO
{
    using System.Runtime.InteropServices;


    /// <summary>
    /// Windows' CHAR_INFO: one console cell, a UTF-16 character and its colour attributes
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    struct CharInfo
    {
        /// <summary>
        /// Field order and sizes follow CHAR_INFO, and sequential layout keeps them so for
        /// WriteConsoleOutputW.
        /// </summary>
        public char UnicodeChar;
        /// <summary>
        /// Low four bits are the foreground colour index, the next four the background.
        /// </summary>
        public short Attributes;
    }
}
