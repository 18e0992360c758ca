// Stands in for UnityEngine.Matrix4x4: a column-major 4x4 float matrix.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Matrix4x4
    {
        public float m00, m10, m20, m30, m01, m11, m21, m31, m02, m12, m22, m32, m03, m13, m23, m33;

        public Matrix4x4(Vector4 c0, Vector4 c1, Vector4 c2, Vector4 c3)
        {
            m00 = c0.x; m10 = c0.y; m20 = c0.z; m30 = c0.w;
            m01 = c1.x; m11 = c1.y; m21 = c1.z; m31 = c1.w;
            m02 = c2.x; m12 = c2.y; m22 = c2.z; m32 = c2.w;
            m03 = c3.x; m13 = c3.y; m23 = c3.z; m33 = c3.w;
        }

        public Matrix4x4 transpose => new Matrix4x4(
            new Vector4(m00, m01, m02, m03), new Vector4(m10, m11, m12, m13),
            new Vector4(m20, m21, m22, m23), new Vector4(m30, m31, m32, m33));

        public static Matrix4x4 Scale(Vector3 s) => new Matrix4x4(
            new Vector4(s.x, 0, 0, 0), new Vector4(0, s.y, 0, 0), new Vector4(0, 0, s.z, 0), new Vector4(0, 0, 0, 1));

        public float this[int r, int c]
        {
            // Indices outside 0 to 3 do not throw here, unlike Unity, which throws
            // IndexOutOfRangeException. The getter falls back to row or column 3, and the setter
            // writes whichever field c*4+r picks, which is m33 for anything past 14.
            get => c switch
            {
                0 => r switch { 0 => m00, 1 => m10, 2 => m20, _ => m30 },
                1 => r switch { 0 => m01, 1 => m11, 2 => m21, _ => m31 },
                2 => r switch { 0 => m02, 1 => m12, 2 => m22, _ => m32 },
                _ => r switch { 0 => m03, 1 => m13, 2 => m23, _ => m33 },
            };
            set
            {
                switch (c * 4 + r)
                {
                    case 0: m00 = value; break; case 1: m10 = value; break; case 2: m20 = value; break; case 3: m30 = value; break;
                    case 4: m01 = value; break; case 5: m11 = value; break; case 6: m21 = value; break; case 7: m31 = value; break;
                    case 8: m02 = value; break; case 9: m12 = value; break; case 10: m22 = value; break; case 11: m32 = value; break;
                    case 12: m03 = value; break; case 13: m13 = value; break; case 14: m23 = value; break; default: m33 = value; break;
                }
            }
        }

        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
        {
            var col = new Vector4[4];
            for (int c = 0; c < 4; c++)
            {
                float R(int r) => a[r, 0] * b[0, c] + a[r, 1] * b[1, c] + a[r, 2] * b[2, c] + a[r, 3] * b[3, c];
                col[c] = new Vector4(R(0), R(1), R(2), R(3));
            }
            return new Matrix4x4(col[0], col[1], col[2], col[3]);
        }

        public Vector3 MultiplyPoint(Vector3 p)
        {
            float w = m30 * p.x + m31 * p.y + m32 * p.z + m33;
            return new Vector3(m00 * p.x + m01 * p.y + m02 * p.z + m03, m10 * p.x + m11 * p.y + m12 * p.z + m13,
                m20 * p.x + m21 * p.y + m22 * p.z + m23) / w;
        }
    }
}
