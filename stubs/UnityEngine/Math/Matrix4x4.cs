// Stand-in for the Unity engine: Matrix4x4 (column vectors, stored column-major as Unity indexes it).
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    [StructLayout(LayoutKind.Sequential)]
    public struct Matrix4x4 : IEquatable<Matrix4x4>
    {
        public float m00, m10, m20, m30, m01, m11, m21, m31, m02, m12, m22, m32, m03, m13, m23, m33;

        public Matrix4x4(Vector4 c0, Vector4 c1, Vector4 c2, Vector4 c3)
        {
            m00 = c0.x; m10 = c0.y; m20 = c0.z; m30 = c0.w; m01 = c1.x; m11 = c1.y; m21 = c1.z; m31 = c1.w;
            m02 = c2.x; m12 = c2.y; m22 = c2.z; m32 = c2.w; m03 = c3.x; m13 = c3.y; m23 = c3.z; m33 = c3.w;
        }
        public float this[int i]
        {
            get { if ((uint)i > 15) throw new IndexOutOfRangeException("Invalid matrix index!"); return Unsafe.Add(ref m00, i); }
            set { if ((uint)i > 15) throw new IndexOutOfRangeException("Invalid matrix index!"); Unsafe.Add(ref m00, i) = value; }
        }
        public float this[int row, int col] { get => this[row + col * 4]; set => this[row + col * 4] = value; }

        public static Matrix4x4 zero => new Matrix4x4();
        public static Matrix4x4 identity => new Matrix4x4 { m00 = 1, m11 = 1, m22 = 1, m33 = 1 };

        public Vector4 GetColumn(int i) => new Vector4(this[0, i], this[1, i], this[2, i], this[3, i]);
        public Vector4 GetRow(int i) => new Vector4(this[i, 0], this[i, 1], this[i, 2], this[i, 3]);
        public void SetColumn(int i, Vector4 v) { this[0, i] = v.x; this[1, i] = v.y; this[2, i] = v.z; this[3, i] = v.w; }
        public void SetRow(int i, Vector4 v) { this[i, 0] = v.x; this[i, 1] = v.y; this[i, 2] = v.z; this[i, 3] = v.w; }

        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
        {
            var r = new Matrix4x4();
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    r[i, j] = a[i, 0] * b[0, j] + a[i, 1] * b[1, j] + a[i, 2] * b[2, j] + a[i, 3] * b[3, j];
            return r;
        }
        public static Vector4 operator *(Matrix4x4 m, Vector4 v) => new Vector4(Vector4.Dot(m.GetRow(0), v), Vector4.Dot(m.GetRow(1), v), Vector4.Dot(m.GetRow(2), v), Vector4.Dot(m.GetRow(3), v));
        public Vector3 MultiplyPoint(Vector3 p)
        {
            Vector4 r = this * new Vector4(p.x, p.y, p.z, 1f);
            return new Vector3(r.x, r.y, r.z) / r.w;
        }
        public Vector3 MultiplyPoint3x4(Vector3 p) => (Vector3)(this * new Vector4(p.x, p.y, p.z, 1f));
        public Vector3 MultiplyVector(Vector3 v) => (Vector3)(this * new Vector4(v.x, v.y, v.z, 0f));

        public static Matrix4x4 Translate(Vector3 v) { var m = identity; m.m03 = v.x; m.m13 = v.y; m.m23 = v.z; return m; }
        public static Matrix4x4 Scale(Vector3 v) => new Matrix4x4 { m00 = v.x, m11 = v.y, m22 = v.z, m33 = 1 };
        public static Matrix4x4 Rotate(Quaternion q)
        {
            float x = q.x, y = q.y, z = q.z, w = q.w;
            return new Matrix4x4
            {
                m00 = 1 - 2 * (y * y + z * z), m01 = 2 * (x * y - w * z), m02 = 2 * (x * z + w * y),
                m10 = 2 * (x * y + w * z), m11 = 1 - 2 * (x * x + z * z), m12 = 2 * (y * z - w * x),
                m20 = 2 * (x * z - w * y), m21 = 2 * (y * z + w * x), m22 = 1 - 2 * (x * x + y * y), m33 = 1
            };
        }
        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s) => Translate(pos) * Rotate(q) * Scale(s);
        public void SetTRS(Vector3 pos, Quaternion q, Vector3 s) { this = TRS(pos, q, s); }
        public static Matrix4x4 Perspective(float fov, float aspect, float near, float far)
        {
            float c = 1f / (float)Math.Tan(fov * Mathf.Deg2Rad * 0.5f), d = near - far;
            return new Matrix4x4 { m00 = c / aspect, m11 = c, m22 = (far + near) / d, m23 = 2f * far * near / d, m32 = -1f };
        }
        public static Matrix4x4 Ortho(float l, float r, float b, float t, float n, float f) => new Matrix4x4
        {
            m00 = 2f / (r - l), m11 = 2f / (t - b), m22 = -2f / (f - n),
            m03 = -(r + l) / (r - l), m13 = -(t + b) / (t - b), m23 = -(f + n) / (f - n), m33 = 1f
        };

        public Quaternion rotation => Quaternion.FromBasis(((Vector3)GetColumn(0)).normalized, ((Vector3)GetColumn(1)).normalized, ((Vector3)GetColumn(2)).normalized);
        public Vector3 lossyScale => new Vector3(((Vector3)GetColumn(0)).magnitude, ((Vector3)GetColumn(1)).magnitude, ((Vector3)GetColumn(2)).magnitude);
        public Matrix4x4 transpose { get { var r = new Matrix4x4(); for (int i = 0; i < 4; i++) for (int j = 0; j < 4; j++) r[i, j] = this[j, i]; return r; } }
        public Matrix4x4 inverse { get { Matrix4x4 inv; return Invert(this, out inv) == 0f ? zero : inv; } }
        public static Matrix4x4 Inverse(Matrix4x4 m) => m.inverse;

        // Cofactor expansion over 2x2 minors; returns the determinant.
        static float Invert(Matrix4x4 m, out Matrix4x4 r)
        {
            float s0 = m.m00 * m.m11 - m.m10 * m.m01, s1 = m.m00 * m.m12 - m.m10 * m.m02, s2 = m.m00 * m.m13 - m.m10 * m.m03;
            float s3 = m.m01 * m.m12 - m.m11 * m.m02, s4 = m.m01 * m.m13 - m.m11 * m.m03, s5 = m.m02 * m.m13 - m.m12 * m.m03;
            float c5 = m.m22 * m.m33 - m.m32 * m.m23, c4 = m.m21 * m.m33 - m.m31 * m.m23, c3 = m.m21 * m.m32 - m.m31 * m.m22;
            float c2 = m.m20 * m.m33 - m.m30 * m.m23, c1 = m.m20 * m.m32 - m.m30 * m.m22, c0 = m.m20 * m.m31 - m.m30 * m.m21;
            float det = s0 * c5 - s1 * c4 + s2 * c3 + s3 * c2 - s4 * c1 + s5 * c0;
            r = new Matrix4x4();
            if (det == 0f) return 0f;
            float k = 1f / det;
            r.m00 = (m.m11 * c5 - m.m12 * c4 + m.m13 * c3) * k;
            r.m01 = (-m.m01 * c5 + m.m02 * c4 - m.m03 * c3) * k;
            r.m02 = (m.m31 * s5 - m.m32 * s4 + m.m33 * s3) * k;
            r.m03 = (-m.m21 * s5 + m.m22 * s4 - m.m23 * s3) * k;
            r.m10 = (-m.m10 * c5 + m.m12 * c2 - m.m13 * c1) * k;
            r.m11 = (m.m00 * c5 - m.m02 * c2 + m.m03 * c1) * k;
            r.m12 = (-m.m30 * s5 + m.m32 * s2 - m.m33 * s1) * k;
            r.m13 = (m.m20 * s5 - m.m22 * s2 + m.m23 * s1) * k;
            r.m20 = (m.m10 * c4 - m.m11 * c2 + m.m13 * c0) * k;
            r.m21 = (-m.m00 * c4 + m.m01 * c2 - m.m03 * c0) * k;
            r.m22 = (m.m30 * s4 - m.m31 * s2 + m.m33 * s0) * k;
            r.m23 = (-m.m20 * s4 + m.m21 * s2 - m.m23 * s0) * k;
            r.m30 = (-m.m10 * c3 + m.m11 * c1 - m.m12 * c0) * k;
            r.m31 = (m.m00 * c3 - m.m01 * c1 + m.m02 * c0) * k;
            r.m32 = (-m.m30 * s3 + m.m31 * s1 - m.m32 * s0) * k;
            r.m33 = (m.m20 * s3 - m.m21 * s1 + m.m22 * s0) * k;
            return det;
        }

        /// <summary>
        /// This stub compares all sixteen floats exactly, while Unity's == compares the four
        /// columns with Vector4 ==, which treats columns that differ by a tiny amount as equal.
        /// </summary>
        public static bool operator ==(Matrix4x4 a, Matrix4x4 b) => a.Equals(b);
        public static bool operator !=(Matrix4x4 a, Matrix4x4 b) => !a.Equals(b);
        public bool Equals(Matrix4x4 o) { for (int i = 0; i < 16; i++) if (!this[i].Equals(o[i])) return false; return true; }
        public override bool Equals(object o) => o is Matrix4x4 m && Equals(m);
        public override int GetHashCode() => GetColumn(0).GetHashCode() ^ (GetColumn(1).GetHashCode() << 2) ^ (GetColumn(2).GetHashCode() >> 2) ^ (GetColumn(3).GetHashCode() >> 1);
        public override string ToString()
        {
            var c = CultureInfo.InvariantCulture; var sb = new System.Text.StringBuilder();
            for (int i = 0; i < 4; i++) sb.Append(string.Join("\t", this[i, 0].ToString("F5", c), this[i, 1].ToString("F5", c), this[i, 2].ToString("F5", c), this[i, 3].ToString("F5", c))).Append('\n');
            return sb.ToString();
        }
    }
}
