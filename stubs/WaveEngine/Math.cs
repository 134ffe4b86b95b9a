// Stand-in for the engine's math and colour types; they compute for real.
using System;
using System.Globalization;

namespace WaveEngine.Common.Math
{
    public static class MathHelper
    {
        public const float PiOver2 = (float)(System.Math.PI / 2);
    }

    public struct Vector2
    {
        public float X;
        public float Y;

        public Vector2(float x, float y)
        {
            this.X = x;
            this.Y = y;
        }

        public static Vector2 Zero => new Vector2(0, 0);

        public static Vector2 One => new Vector2(1, 1);

        /// <summary>The centre of a unit area, used as a relative origin.</summary>
        public static Vector2 Center => new Vector2(0.5f, 0.5f);

        public float Length() => (float)System.Math.Sqrt((this.X * this.X) + (this.Y * this.Y));

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.X + b.X, a.Y + b.Y);

        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.X - b.X, a.Y - b.Y);

        public static Vector2 operator *(Vector2 a, float s) => new Vector2(a.X * s, a.Y * s);
    }

    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float value)
            : this(value, value, value)
        {
        }

        public Vector3(float x, float y, float z)
        {
            this.X = x;
            this.Y = y;
            this.Z = z;
        }

        public static Vector3 Zero => new Vector3(0);

        public static Vector3 One => new Vector3(1);

        public static Vector3 UnitY => new Vector3(0, 1, 0);

        public float Length() => (float)System.Math.Sqrt((this.X * this.X) + (this.Y * this.Y) + (this.Z * this.Z));

        public void Normalize()
        {
            float length = this.Length();
            if (length > 0)
            {
                this = this * (1 / length);
            }
        }

        public static Vector3 Cross(Vector3 a, Vector3 b) =>
            new Vector3((a.Y * b.Z) - (a.Z * b.Y), (a.Z * b.X) - (a.X * b.Z), (a.X * b.Y) - (a.Y * b.X));

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);

        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

        public static Vector3 operator -(Vector3 a) => new Vector3(-a.X, -a.Y, -a.Z);

        public static Vector3 operator *(Vector3 a, float s) => new Vector3(a.X * s, a.Y * s, a.Z * s);
    }

    /// <summary>Row-major 4x4 matrix for row vectors: translation lives in M41..M43.</summary>
    public struct Matrix
    {
        public float M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44;

        public static Matrix Identity => new Matrix { M11 = 1, M22 = 1, M33 = 1, M44 = 1 };

        public Vector3 Translation => new Vector3(this.M41, this.M42, this.M43);

        public Vector3 Forward => new Vector3(-this.M31, -this.M32, -this.M33);

        public static Matrix CreateTranslation(float x, float y, float z)
        {
            var m = Identity;
            m.M41 = x;
            m.M42 = y;
            m.M43 = z;
            return m;
        }

        public static Matrix CreateRotationY(float radians)
        {
            float c = (float)System.Math.Cos(radians), s = (float)System.Math.Sin(radians);
            var m = Identity;
            m.M11 = c;
            m.M13 = -s;
            m.M31 = s;
            m.M33 = c;
            return m;
        }

        public static Matrix CreateRotationZ(float radians)
        {
            float c = (float)System.Math.Cos(radians), s = (float)System.Math.Sin(radians);
            var m = Identity;
            m.M11 = c;
            m.M12 = s;
            m.M21 = -s;
            m.M22 = c;
            return m;
        }

        public static Matrix operator *(Matrix a, Matrix b)
        {
            float[] x = a.ToArray(), y = b.ToArray(), r = new float[16];
            for (int row = 0; row < 4; row++)
            {
                for (int col = 0; col < 4; col++)
                {
                    for (int k = 0; k < 4; k++)
                    {
                        r[(row * 4) + col] += x[(row * 4) + k] * y[(k * 4) + col];
                    }
                }
            }

            return new Matrix
            {
                M11 = r[0], M12 = r[1], M13 = r[2], M14 = r[3],
                M21 = r[4], M22 = r[5], M23 = r[6], M24 = r[7],
                M31 = r[8], M32 = r[9], M33 = r[10], M34 = r[11],
                M41 = r[12], M42 = r[13], M43 = r[14], M44 = r[15],
            };
        }

        private float[] ToArray() => new[] { M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44 };
    }

    public struct BoundingBox
    {
        public Vector3 Min;
        public Vector3 Max;

        public BoundingBox(Vector3 min, Vector3 max)
        {
            this.Min = min;
            this.Max = max;
        }
    }

    public struct Rectangle
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;

        public Rectangle(int x, int y, int width, int height)
        {
            this.X = x;
            this.Y = y;
            this.Width = width;
            this.Height = height;
        }
    }
}

namespace WaveEngine.Common.Graphics
{
    public struct Color
    {
        public byte R;
        public byte G;
        public byte B;
        public byte A;

        public Color(byte r, byte g, byte b, byte a)
        {
            this.R = r;
            this.G = g;
            this.B = b;
            this.A = a;
        }

        public Color(float r, float g, float b)
            : this(r, g, b, 1f)
        {
        }

        public Color(float r, float g, float b, float a)
            : this(ToByte(r), ToByte(g), ToByte(b), ToByte(a))
        {
        }

        /// <summary>Parses "#rrggbb" or "#rrggbbaa".</summary>
        public Color(string hex)
        {
            string digits = hex.TrimStart('#');
            uint value = uint.Parse(digits, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            if (digits.Length == 6)
            {
                value = (value << 8) | 0xff;
            }

            this.R = (byte)(value >> 24);
            this.G = (byte)(value >> 16);
            this.B = (byte)(value >> 8);
            this.A = (byte)value;
        }

        public static Color White => new Color(255, 255, 255, 255);

        public static Color Black => new Color(0, 0, 0, 255);

        public static Color Gray => new Color(128, 128, 128, 255);

        public static Color DarkGray => new Color(169, 169, 169, 255);

        public static Color Transparent => new Color(0, 0, 0, 0);

        public static bool operator ==(Color a, Color b) => a.R == b.R && a.G == b.G && a.B == b.B && a.A == b.A;

        public static bool operator !=(Color a, Color b) => !(a == b);

        public override bool Equals(object obj) => obj is Color other && this == other;

        public override int GetHashCode() => (this.R << 24) | (this.G << 16) | (this.B << 8) | this.A;

        private static byte ToByte(float value) => (byte)System.Math.Round(System.Math.Max(0, System.Math.Min(1, value)) * 255);
    }
}
