namespace DORVAVO
{
    /// <summary>
    /// A point on the screen in device pixels (x, y) and in 0-1 screen coordinates (u, v)
    /// </summary>
    struct ScreenPoint<T>
    {
        /// <summary>
        /// Effects place colour by u, v so they do not depend on resolution. x, y only address the
        /// draw.
        /// </summary>
        public T x, y;
        public double u, v;
    }
}
