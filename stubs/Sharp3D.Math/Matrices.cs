// A small replacement of the Sharp3D.Math library for this project: the matrix types it uses.
// Matrices act on column vectors, M * v.
namespace Sharp3D.Math.Core {
    public struct M33f {
        private V3f c0, c1, c2;

        /// <summary>
        /// Takes the three columns.
        /// </summary>
        public M33f(V3f c0, V3f c1, V3f c2) {
            this.c0 = c0; this.c1 = c1; this.c2 = c2;
        }

        public static V3f operator *(M33f m, V3f v) {
            return new V3f(m.c0.X * v.X + m.c1.X * v.Y + m.c2.X * v.Z,
                           m.c0.Y * v.X + m.c1.Y * v.Y + m.c2.Y * v.Z,
                           m.c0.Z * v.X + m.c1.Z * v.Y + m.c2.Z * v.Z);
        }
    }

    public struct M44d {
        // row-major: m[4 * row + column]
        private double[] m;

        /// <summary>
        /// Rotation about the axis by the right-hand rule.
        /// </summary>
        public static M44d Rotation(V3d axis, double radians) {
            double length = System.Math.Sqrt(axis.X * axis.X + axis.Y * axis.Y + axis.Z * axis.Z);
            double x = axis.X / length, y = axis.Y / length, z = axis.Z / length;
            double c = System.Math.Cos(radians), s = System.Math.Sin(radians), t = 1 - c;
            return new M44d { m = new double[] {
                t * x * x + c,     t * x * y - s * z, t * x * z + s * y, 0,
                t * x * y + s * z, t * y * y + c,     t * y * z - s * x, 0,
                t * x * z - s * y, t * y * z + s * x, t * z * z + c,     0,
                0,                 0,                 0,                 1 } };
        }

        public static M44d operator *(M44d a, M44d b) {
            double[] r = new double[16];
            for (int row = 0; row < 4; row++)
                for (int col = 0; col < 4; col++)
                    for (int k = 0; k < 4; k++)
                        r[4 * row + col] += a.m[4 * row + k] * b.m[4 * k + col];
            return new M44d { m = r };
        }

        /// <summary>
        /// Applies the rotation part to a direction; the translation column is left out.
        /// </summary>
        public static V3d TransformDir(M44d a, V3d v) {
            double[] m = a.m;
            return new V3d(m[0] * v.X + m[1] * v.Y + m[2] * v.Z,
                           m[4] * v.X + m[5] * v.Y + m[6] * v.Z,
                           m[8] * v.X + m[9] * v.Y + m[10] * v.Z);
        }
    }
}
