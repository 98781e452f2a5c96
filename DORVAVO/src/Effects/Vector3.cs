using System;

namespace DORVAVO.Effects {
    /// <summary>
    /// A 3D vector. Matrices are 4x4, row by row, as double[16], applied to column vectors
    /// </summary>
    struct Vector3 {
        public double x, y, z;

        public Vector3(double x, double y, double z) {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, double s) => new Vector3(a.x * s, a.y * s, a.z * s);

        public Vector3 Normalized() {
            double length = Math.Sqrt(x * x + y * y + z * z);
            // A zero-length vector comes back unchanged instead of becoming NaN.
            return length == 0 ? this : this * (1.0 / length);
        }

        // position: rotation, scale and translation
        public Vector3 Transformed(double[] m) {
            // m needs at least 12 entries. The bottom row is ignored, so w is taken as 1.
            return new Vector3(
                m[0] * x + m[1] * y + m[2] * z + m[3],
                m[4] * x + m[5] * y + m[6] * z + m[7],
                m[8] * x + m[9] * y + m[10] * z + m[11]);
        }

        // projection, divided by w
        public Vector3 PerspectiveTransformed(double[] m) {
            // w comes from the bottom row. There is no guard, so w of 0 yields infinities or NaN.
            double w = m[12] * x + m[13] * y + m[14] * z + m[15];
            return Transformed(m) * (1.0 / w);
        }

        // direction: rotation and scale only
        public Vector3 RotationTransformed(double[] m) {
            // The translation entries m[3], m[7] and m[11] are left out, so a direction is never
            // shifted.
            return new Vector3(
                m[0] * x + m[1] * y + m[2] * z,
                m[4] * x + m[5] * y + m[6] * z,
                m[8] * x + m[9] * y + m[10] * z);
        }
    }
}
