// A stand-in for Managed DirectX 9 that keeps state and draws nothing.
// The math types compute for real: left-handed, row vectors, Direct3D conventions.
using System;

namespace Microsoft.DirectX
{
    public struct Vector3
    {
        public float X, Y, Z;

        public Vector3(float x, float y, float z)
        {
            X = x; Y = y; Z = z;
        }

        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

        public static Vector3 operator -(Vector3 v) => new Vector3(-v.X, -v.Y, -v.Z);

        public static float Dot(Vector3 a, Vector3 b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;

        public static Vector3 Cross(Vector3 a, Vector3 b) =>
            new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);

        public void Normalize()
        {
            float length = (float)Math.Sqrt(Dot(this, this));
            X /= length; Y /= length; Z /= length;
        }
    }

    /// <summary>The plane A*x + B*y + C*z + D = 0.</summary>
    public struct Plane
    {
        public float A, B, C, D;

        public static Plane FromPointNormal(Vector3 point, Vector3 normal) =>
            new Plane { A = normal.X, B = normal.Y, C = normal.Z, D = -Vector3.Dot(point, normal) };
    }

    /// <summary>A 4x4 matrix applied to row vectors (v * M), so translation sits in the fourth row.</summary>
    public struct Matrix
    {
        public float M11, M12, M13, M14;
        public float M21, M22, M23, M24;
        public float M31, M32, M33, M34;
        public float M41, M42, M43, M44;

        public static Matrix Identity => new Matrix { M11 = 1, M22 = 1, M33 = 1, M44 = 1 };

        public static Matrix Multiply(Matrix a, Matrix b) => new Matrix
        {
            M11 = a.M11 * b.M11 + a.M12 * b.M21 + a.M13 * b.M31 + a.M14 * b.M41,
            M12 = a.M11 * b.M12 + a.M12 * b.M22 + a.M13 * b.M32 + a.M14 * b.M42,
            M13 = a.M11 * b.M13 + a.M12 * b.M23 + a.M13 * b.M33 + a.M14 * b.M43,
            M14 = a.M11 * b.M14 + a.M12 * b.M24 + a.M13 * b.M34 + a.M14 * b.M44,
            M21 = a.M21 * b.M11 + a.M22 * b.M21 + a.M23 * b.M31 + a.M24 * b.M41,
            M22 = a.M21 * b.M12 + a.M22 * b.M22 + a.M23 * b.M32 + a.M24 * b.M42,
            M23 = a.M21 * b.M13 + a.M22 * b.M23 + a.M23 * b.M33 + a.M24 * b.M43,
            M24 = a.M21 * b.M14 + a.M22 * b.M24 + a.M23 * b.M34 + a.M24 * b.M44,
            M31 = a.M31 * b.M11 + a.M32 * b.M21 + a.M33 * b.M31 + a.M34 * b.M41,
            M32 = a.M31 * b.M12 + a.M32 * b.M22 + a.M33 * b.M32 + a.M34 * b.M42,
            M33 = a.M31 * b.M13 + a.M32 * b.M23 + a.M33 * b.M33 + a.M34 * b.M43,
            M34 = a.M31 * b.M14 + a.M32 * b.M24 + a.M33 * b.M34 + a.M34 * b.M44,
            M41 = a.M41 * b.M11 + a.M42 * b.M21 + a.M43 * b.M31 + a.M44 * b.M41,
            M42 = a.M41 * b.M12 + a.M42 * b.M22 + a.M43 * b.M32 + a.M44 * b.M42,
            M43 = a.M41 * b.M13 + a.M42 * b.M23 + a.M43 * b.M33 + a.M44 * b.M43,
            M44 = a.M41 * b.M14 + a.M42 * b.M24 + a.M43 * b.M34 + a.M44 * b.M44,
        };

        /// <summary>this = this * m.</summary>
        public void Multiply(Matrix m)
        {
            this = Multiply(this, m);
        }

        /// <summary>Makes this matrix the translation by (x, y, z).</summary>
        public void Translate(float x, float y, float z)
        {
            this = Identity;
            M41 = x; M42 = y; M43 = z;
        }

        public void Translate(Vector3 v)
        {
            Translate(v.X, v.Y, v.Z);
        }

        /// <summary>Makes this matrix the reflection through the plane.</summary>
        public void Reflect(Plane p)
        {
            float length = (float)Math.Sqrt(p.A * p.A + p.B * p.B + p.C * p.C);
            float a = p.A / length, b = p.B / length, c = p.C / length, d = p.D / length;
            this = new Matrix
            {
                M11 = 1 - 2 * a * a, M12 = -2 * a * b, M13 = -2 * a * c,
                M21 = -2 * b * a, M22 = 1 - 2 * b * b, M23 = -2 * b * c,
                M31 = -2 * c * a, M32 = -2 * c * b, M33 = 1 - 2 * c * c,
                M41 = -2 * d * a, M42 = -2 * d * b, M43 = -2 * d * c, M44 = 1,
            };
        }

        public static Matrix Translation(Vector3 v)
        {
            Matrix m = Identity;
            m.Translate(v);
            return m;
        }

        public static Matrix Scaling(float x, float y, float z) => new Matrix { M11 = x, M22 = y, M33 = z, M44 = 1 };

        public static Matrix RotationX(float angle)
        {
            float c = (float)Math.Cos(angle), s = (float)Math.Sin(angle);
            return new Matrix { M11 = 1, M22 = c, M23 = s, M32 = -s, M33 = c, M44 = 1 };
        }

        public static Matrix RotationY(float angle)
        {
            float c = (float)Math.Cos(angle), s = (float)Math.Sin(angle);
            return new Matrix { M11 = c, M13 = -s, M22 = 1, M31 = s, M33 = c, M44 = 1 };
        }

        public static Matrix RotationZ(float angle)
        {
            float c = (float)Math.Cos(angle), s = (float)Math.Sin(angle);
            return new Matrix { M11 = c, M12 = s, M21 = -s, M22 = c, M33 = 1, M44 = 1 };
        }

        /// <summary>Roll about Z first, then pitch about X, then yaw about Y.</summary>
        public static Matrix RotationYawPitchRoll(float yaw, float pitch, float roll) =>
            Multiply(Multiply(RotationZ(roll), RotationX(pitch)), RotationY(yaw));

        /// <summary>Maps view-space z in [zNear, zFar] to depth [0, 1]; w takes view-space z.</summary>
        public static Matrix PerspectiveFovLH(float fieldOfViewY, float aspectRatio, float zNear, float zFar)
        {
            float yScale = 1 / (float)Math.Tan(fieldOfViewY / 2);
            float q = zFar / (zFar - zNear);
            return new Matrix { M11 = yScale / aspectRatio, M22 = yScale, M33 = q, M34 = 1, M43 = -q * zNear };
        }

        /// <summary>Maps [left, right] x [bottom, top] on the near plane to [-1, 1] x [-1, 1].</summary>
        public static Matrix PerspectiveOffCenterLH(float left, float right, float bottom, float top, float zNear, float zFar)
        {
            float q = zFar / (zFar - zNear);
            return new Matrix
            {
                M11 = 2 * zNear / (right - left),
                M22 = 2 * zNear / (top - bottom),
                M31 = (left + right) / (left - right),
                M32 = (top + bottom) / (bottom - top),
                M33 = q, M34 = 1, M43 = -q * zNear,
            };
        }

        /// <summary>View matrix for an eye at cameraPosition looking toward cameraTarget (the +z axis of view space).</summary>
        public static Matrix LookAtLH(Vector3 cameraPosition, Vector3 cameraTarget, Vector3 cameraUpVector)
        {
            Vector3 z = cameraTarget - cameraPosition;
            z.Normalize();
            Vector3 x = Vector3.Cross(cameraUpVector, z);
            x.Normalize();
            Vector3 y = Vector3.Cross(z, x);
            return new Matrix
            {
                M11 = x.X, M12 = y.X, M13 = z.X,
                M21 = x.Y, M22 = y.Y, M23 = z.Y,
                M31 = x.Z, M32 = y.Z, M33 = z.Z,
                M41 = -Vector3.Dot(x, cameraPosition), M42 = -Vector3.Dot(y, cameraPosition), M43 = -Vector3.Dot(z, cameraPosition), M44 = 1,
            };
        }
    }

    public class DirectXException : Exception
    {
        public DirectXException(string message) : base(message) { }

        /// <summary>
        /// ErrorString only repeats the message given to the constructor, whereas Managed DirectX
        /// derives it from the error code.
        /// </summary>
        public string ErrorString => Message;
    }
}
