// Stand-in for the host's math library (ABB.Robotics.Math): vectors, rigid 4x4 frames and
// quaternions, doing the real computations. Conventions: a Matrix4 holds its axes x, y, z and its
// translation t; a * b applies b first; Euler angles are XYZ in radians (R = Rz * Ry * Rx);
// Quaternion.q1 is the scalar part.
using System;
using System.Globalization;

namespace ABB.Robotics.Math
{
    public struct Vector4
    {
        public double x, y, z, w;

        public Vector4(double x, double y, double z, double w)
        {
            this.x = x; this.y = y; this.z = z; this.w = w;
        }
    }

    public struct Matrix3
    {
        public Vector3 x, y, z;
    }

    public struct Vector3
    {
        public double x, y, z;

        public Vector3(double x, double y, double z)
        {
            this.x = x; this.y = y; this.z = z;
        }

        public Vector3(double[] values) : this(values[0], values[1], values[2]) { }

        public Vector3(Vector4 v) : this(v.x, v.y, v.z) { }

        public static Vector3 ZeroVector => new Vector3(0, 0, 0);

        public static Vector3 XVector => new Vector3(1, 0, 0);

        public double this[int index]
        {
            get { return index == 0 ? x : index == 1 ? y : z; }
            set { if (index == 0) x = value; else if (index == 1) y = value; else z = value; }
        }

        public double Dot(Vector3 v) => x * v.x + y * v.y + z * v.z;

        public Vector3 Cross(Vector3 v) => new Vector3(y * v.z - z * v.y, z * v.x - x * v.z, x * v.y - y * v.x);

        public double SquareLength() => Dot(this);

        public double Length() => System.Math.Sqrt(SquareLength());

        public void Normalize()
        {
            double len = Length();
            if (len > 0)
                this = this * (1 / len);
        }

        public Vector3 Add(Vector3 v) => this + v;

        /// <summary>Parses three space-separated numbers, e.g. " -0.036 -0.01 0.091".</summary>
        public static bool TryParse(string s, out Vector3 result)
        {
            result = ZeroVector;
            string[] parts = (s ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            double[] v = new double[3];
            if (parts.Length != 3)
                return false;
            for (int i = 0; i < 3; i++)
                if (!double.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out v[i]))
                    return false;
            result = new Vector3(v);
            return true;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, double f) => new Vector3(a.x * f, a.y * f, a.z * f);
        public static Vector3 operator *(double f, Vector3 a) => a * f;
        public static bool operator ==(Vector3 a, Vector3 b) => a.x == b.x && a.y == b.y && a.z == b.z;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        public override bool Equals(object obj) => obj is Vector3 v && v == this;
        public override int GetHashCode() => x.GetHashCode() ^ y.GetHashCode() ^ z.GetHashCode();
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:0.###}, {1:0.###}, {2:0.###})", x, y, z);
    }

    public struct Quaternion
    {
        public double q1, q2, q3, q4;

        public Quaternion(double q1, double q2, double q3, double q4)
        {
            this.q1 = q1; this.q2 = q2; this.q3 = q3; this.q4 = q4;
        }
    }

    public struct Matrix4
    {
        public Vector4 x, y, z, t;

        public Matrix4(Vector3 xAxis, Vector3 yAxis, Vector3 zAxis, Vector3 translation)
        {
            x = new Vector4(xAxis.x, xAxis.y, xAxis.z, 0);
            y = new Vector4(yAxis.x, yAxis.y, yAxis.z, 0);
            z = new Vector4(zAxis.x, zAxis.y, zAxis.z, 0);
            t = new Vector4(translation.x, translation.y, translation.z, 1);
        }

        public Matrix4(Vector3 translation) : this(new Vector3(1, 0, 0), new Vector3(0, 1, 0), new Vector3(0, 0, 1), translation) { }

        public Matrix4(Vector3 translation, Vector3 eulerAngles) : this(translation)
        {
            EulerXYZ = eulerAngles;
        }

        public Matrix4(Vector3 translation, Quaternion q) : this(translation)
        {
            double n = System.Math.Sqrt(q.q1 * q.q1 + q.q2 * q.q2 + q.q3 * q.q3 + q.q4 * q.q4);
            double w = q.q1 / n, a = q.q2 / n, b = q.q3 / n, c = q.q4 / n;
            SetAxes(new Vector3(1 - 2 * (b * b + c * c), 2 * (a * b + w * c), 2 * (a * c - w * b)),
                    new Vector3(2 * (a * b - w * c), 1 - 2 * (a * a + c * c), 2 * (b * c + w * a)),
                    new Vector3(2 * (a * c + w * b), 2 * (b * c - w * a), 1 - 2 * (a * a + b * b)));
        }

        public static Matrix4 Identity => new Matrix4(Vector3.ZeroVector);

        public Vector3 Translation
        {
            get { return new Vector3(t); }
            set { t = new Vector4(value.x, value.y, value.z, 1); }
        }

        public Matrix3 UpperLeft
        {
            get { return new Matrix3 { x = new Vector3(x), y = new Vector3(y), z = new Vector3(z) }; }
            set { SetAxes(value.x, value.y, value.z); }
        }

        public Vector3 EulerXYZ
        {
            get
            {
                double ry = System.Math.Asin(-System.Math.Max(-1, System.Math.Min(1, x.z)));
                return new Vector3(System.Math.Atan2(y.z, z.z), ry, System.Math.Atan2(x.y, x.x));
            }
            set
            {
                double ca = System.Math.Cos(value.x), sa = System.Math.Sin(value.x);
                double cb = System.Math.Cos(value.y), sb = System.Math.Sin(value.y);
                double cc = System.Math.Cos(value.z), sc = System.Math.Sin(value.z);
                SetAxes(new Vector3(cb * cc, cb * sc, -sb),
                        new Vector3(sa * sb * cc - ca * sc, sa * sb * sc + ca * cc, sa * cb),
                        new Vector3(ca * sb * cc + sa * sc, ca * sb * sc - sa * cc, ca * cb));
            }
        }

        public Quaternion Quaternion
        {
            get
            {
                double trace = x.x + y.y + z.z;
                if (trace > 0)
                {
                    double s = 0.5 / System.Math.Sqrt(trace + 1);
                    return new Quaternion(0.25 / s, (y.z - z.y) * s, (z.x - x.z) * s, (x.y - y.x) * s);
                }
                if (x.x > y.y && x.x > z.z)
                {
                    double s = 2 * System.Math.Sqrt(1 + x.x - y.y - z.z);
                    return new Quaternion((y.z - z.y) / s, 0.25 * s, (y.x + x.y) / s, (z.x + x.z) / s);
                }
                if (y.y > z.z)
                {
                    double s = 2 * System.Math.Sqrt(1 + y.y - x.x - z.z);
                    return new Quaternion((z.x - x.z) / s, (y.x + x.y) / s, 0.25 * s, (z.y + y.z) / s);
                }
                double s2 = 2 * System.Math.Sqrt(1 + z.z - x.x - y.y);
                return new Quaternion((x.y - y.x) / s2, (z.x + x.z) / s2, (z.y + y.z) / s2, 0.25 * s2);
            }
        }

        private void SetAxes(Vector3 xAxis, Vector3 yAxis, Vector3 zAxis)
        {
            x = new Vector4(xAxis.x, xAxis.y, xAxis.z, 0);
            y = new Vector4(yAxis.x, yAxis.y, yAxis.z, 0);
            z = new Vector4(zAxis.x, zAxis.y, zAxis.z, 0);
        }

        public Vector3 MultiplyVector(Vector3 v) => new Vector3(x) * v.x + new Vector3(y) * v.y + new Vector3(z) * v.z;

        public Vector3 MultiplyPoint(Vector3 p) => MultiplyVector(p) + Translation;

        /// <summary>Inverts this rigid transform in place.</summary>
        public void InvertRigid()
        {
            Vector3 ax = new Vector3(x), ay = new Vector3(y), az = new Vector3(z), tr = Translation;
            SetAxes(new Vector3(ax.x, ay.x, az.x), new Vector3(ax.y, ay.y, az.y), new Vector3(ax.z, ay.z, az.z));
            Translation = MultiplyVector(tr) * -1;
        }

        /// <summary>Rotates the frame about the given axis of its own coordinates (this = this * R).</summary>
        public void Rotate(Vector3 axis, double angle)
        {
            axis.Normalize();
            double s = System.Math.Sin(angle / 2);
            this = this * new Matrix4(Vector3.ZeroVector, new Quaternion(System.Math.Cos(angle / 2), axis.x * s, axis.y * s, axis.z * s));
        }

        /// <summary>Moves the origin by v, given in world coordinates.</summary>
        public void Translate(Vector3 v)
        {
            Translation = Translation + v;
        }

        public bool AlmostEquals(Matrix4 m)
        {
            double[] a = { x.x, x.y, x.z, y.x, y.y, y.z, z.x, z.y, z.z, t.x, t.y, t.z };
            double[] b = { m.x.x, m.x.y, m.x.z, m.y.x, m.y.y, m.y.z, m.z.x, m.z.y, m.z.z, m.t.x, m.t.y, m.t.z };
            for (int i = 0; i < a.Length; i++)
                if (System.Math.Abs(a[i] - b[i]) > 1e-6)
                    return false;
            return true;
        }

        public static Matrix4 operator *(Matrix4 a, Matrix4 b)
        {
            return new Matrix4(a.MultiplyVector(new Vector3(b.x)), a.MultiplyVector(new Vector3(b.y)), a.MultiplyVector(new Vector3(b.z)), a.MultiplyPoint(b.Translation));
        }
    }

    public static class Globals
    {
        public static double DegToRad(double deg) => deg * System.Math.PI / 180;

        public static double RadToDeg(double rad) => rad * 180 / System.Math.PI;

        public static bool AlmostEquals(double a, double b, int precision) => System.Math.Abs(a - b) < System.Math.Pow(10, -precision);
    }
}
