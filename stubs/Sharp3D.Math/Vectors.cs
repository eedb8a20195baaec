// A small replacement of the Sharp3D.Math library for this project: the vector types it uses.
using System;
using System.Globalization;

namespace Sharp3D.Math.Core {
    /// <summary>
    /// Float and double vectors. V3f and V3d convert into each other by explicit casts or by GetV3d
    /// and GetV3f, and V3d to V3f rounds each double to float. They are structs, so Clone and
    /// Normalized hand back copies and leave the original unchanged.
    /// </summary>
    public struct V2f {
        public float X, Y;

        public V2f(float x, float y) {
            X = x; Y = y;
        }
    }

    public struct V3f {
        public float m_x, m_y, m_z;

        public V3f(float x, float y, float z) {
            m_x = x; m_y = y; m_z = z;
        }

        public V3f(double x, double y, double z)
            : this((float)x, (float)y, (float)z) {
        }

        public V3f(V3f v)
            : this(v.m_x, v.m_y, v.m_z) {
        }

        public float X { get { return m_x; } set { m_x = value; } }
        public float Y { get { return m_y; } set { m_y = value; } }
        public float Z { get { return m_z; } set { m_z = value; } }

        public static V3f YAxis { get { return new V3f(0, 1, 0); } }

        public void Normalize() {
            float length = (float)System.Math.Sqrt(m_x * m_x + m_y * m_y + m_z * m_z);
            m_x /= length; m_y /= length; m_z /= length;
        }

        public V3f Normalized() {
            V3f v = this;
            v.Normalize();
            return v;
        }

        public V3f Clone() {
            return this;
        }

        public static V3f CrossProduct(V3f a, V3f b) {
            return new V3f(a.m_y * b.m_z - a.m_z * b.m_y,
                           a.m_z * b.m_x - a.m_x * b.m_z,
                           a.m_x * b.m_y - a.m_y * b.m_x);
        }

        public static V3f operator +(V3f a, V3f b) {
            return new V3f(a.m_x + b.m_x, a.m_y + b.m_y, a.m_z + b.m_z);
        }

        public static V3f operator -(V3f a, V3f b) {
            return new V3f(a.m_x - b.m_x, a.m_y - b.m_y, a.m_z - b.m_z);
        }

        public static V3f operator -(V3f a) {
            return new V3f(-a.m_x, -a.m_y, -a.m_z);
        }

        public static V3f operator /(V3f a, float s) {
            return new V3f(a.m_x / s, a.m_y / s, a.m_z / s);
        }

        public static explicit operator V3d(V3f v) {
            return new V3d(v.m_x, v.m_y, v.m_z);
        }

        public V3d GetV3d() {
            return (V3d)this;
        }

        public override string ToString() {
            return string.Format(CultureInfo.InvariantCulture, "[{0}, {1}, {2}]", m_x, m_y, m_z);
        }
    }

    public struct V3d {
        public double X, Y, Z;

        public V3d(double x, double y, double z) {
            X = x; Y = y; Z = z;
        }

        public static V3d operator *(V3d v, double s) {
            return new V3d(v.X * s, v.Y * s, v.Z * s);
        }

        public static explicit operator V3f(V3d v) {
            return new V3f(v.X, v.Y, v.Z);
        }

        public V3f GetV3f() {
            return (V3f)this;
        }

        public override string ToString() {
            return string.Format(CultureInfo.InvariantCulture, "[{0}, {1}, {2}]", X, Y, Z);
        }
    }
}
