// Stand-in for the math types of XNA Framework 3.1 (Microsoft.Xna.Framework): only the members
// the game calls. XNA's conventions (row vectors, right-handed) are those of System.Numerics, so
// the arithmetic is handed on to it.
using System;
using System.Runtime.CompilerServices;
using Num = System.Numerics;

namespace Microsoft.Xna.Framework
{
    public struct Vector2
    {
        public float X, Y;

        public Vector2(float x, float y) { X = x; Y = y; }

        public static Vector2 Zero { get { return new Vector2(); } }
    }

    public struct Vector3
    {
        public float X, Y, Z;

        public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }

        public static Vector3 Zero { get { return new Vector3(); } }
        public static Vector3 One { get { return new Vector3(1, 1, 1); } }
        public static Vector3 UnitX { get { return new Vector3(1, 0, 0); } }
        public static Vector3 UnitY { get { return new Vector3(0, 1, 0); } }
        public static Vector3 UnitZ { get { return new Vector3(0, 0, 1); } }
        public static Vector3 Up { get { return UnitY; } }

        internal static Vector3 From(Num.Vector3 v) { return Unsafe.As<Num.Vector3, Vector3>(ref v); }
        internal Num.Vector3 N { get { return new Num.Vector3(X, Y, Z); } }

        public float Length() { return N.Length(); }
        public void Normalize() { this = Normalize(this); }
        public static Vector3 Normalize(Vector3 v) { return From(Num.Vector3.Normalize(v.N)); }
        public static float Dot(Vector3 a, Vector3 b) { return Num.Vector3.Dot(a.N, b.N); }
        public static Vector3 Cross(Vector3 a, Vector3 b) { return From(Num.Vector3.Cross(a.N, b.N)); }
        public static void Negate(ref Vector3 v, out Vector3 result) { result = -v; }
        public static Vector3 Transform(Vector3 v, Quaternion q) { return From(Num.Vector3.Transform(v.N, q.N)); }
        public static Vector3 Transform(Vector3 v, Matrix m) { return From(Num.Vector3.Transform(v.N, m.N)); }
        public static Vector3 Min(Vector3 a, Vector3 b) { return From(Num.Vector3.Min(a.N, b.N)); }
        public static Vector3 Max(Vector3 a, Vector3 b) { return From(Num.Vector3.Max(a.N, b.N)); }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return From(a.N + b.N); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return From(a.N - b.N); }
        public static Vector3 operator -(Vector3 v) { return From(-v.N); }
        public static Vector3 operator *(Vector3 v, float s) { return From(v.N * s); }
        public static Vector3 operator *(float s, Vector3 v) { return From(v.N * s); }
        public static Vector3 operator /(Vector3 v, float s) { return From(v.N / s); }

    }

    public struct Vector4
    {
        public float X, Y, Z, W;

        public Vector4(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }

        public static Vector4 Transform(Vector3 v, Matrix m)
        {
            Num.Vector4 r = Num.Vector4.Transform(v.N, m.N);
            return new Vector4(r.X, r.Y, r.Z, r.W);
        }
    }

    public struct Quaternion
    {
        public float X, Y, Z, W;

        public Quaternion(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }

        public static Quaternion Identity { get { return new Quaternion(0, 0, 0, 1); } }

        internal static Quaternion From(Num.Quaternion q) { return new Quaternion(q.X, q.Y, q.Z, q.W); }
        internal Num.Quaternion N { get { return new Num.Quaternion(X, Y, Z, W); } }

        public static Quaternion CreateFromYawPitchRoll(float yaw, float pitch, float roll) { return From(Num.Quaternion.CreateFromYawPitchRoll(yaw, pitch, roll)); }
        public static Quaternion CreateFromAxisAngle(Vector3 axis, float angle) { return From(Num.Quaternion.CreateFromAxisAngle(axis.N, angle)); }

        /// <summary>The rotation a followed by the rotation b.</summary>
        public static void Concatenate(ref Quaternion a, ref Quaternion b, out Quaternion result) { result = From(Num.Quaternion.Concatenate(a.N, b.N)); }
    }

    public struct Matrix
    {
        public float M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44;

        public Matrix(float m11, float m12, float m13, float m14, float m21, float m22, float m23, float m24,
                      float m31, float m32, float m33, float m34, float m41, float m42, float m43, float m44)
        {
            this = From(new Num.Matrix4x4(m11, m12, m13, m14, m21, m22, m23, m24, m31, m32, m33, m34, m41, m42, m43, m44));
        }

        internal static Matrix From(Num.Matrix4x4 m) { return Unsafe.As<Num.Matrix4x4, Matrix>(ref m); }
        internal Num.Matrix4x4 N { get { Matrix m = this; return Unsafe.As<Matrix, Num.Matrix4x4>(ref m); } }

        public static Matrix Identity { get { return From(Num.Matrix4x4.Identity); } }

        public Vector3 Left
        {
            get { return new Vector3(-M11, -M12, -M13); }
            set { M11 = -value.X; M12 = -value.Y; M13 = -value.Z; }
        }
        public Vector3 Up
        {
            get { return new Vector3(M21, M22, M23); }
            set { M21 = value.X; M22 = value.Y; M23 = value.Z; }
        }
        public Vector3 Forward
        {
            get { return new Vector3(-M31, -M32, -M33); }
            set { M31 = -value.X; M32 = -value.Y; M33 = -value.Z; }
        }

        public static Matrix CreateRotationX(float radians) { return From(Num.Matrix4x4.CreateRotationX(radians)); }
        public static Matrix CreateRotationY(float radians) { return From(Num.Matrix4x4.CreateRotationY(radians)); }
        public static Matrix CreateScale(float scale) { return From(Num.Matrix4x4.CreateScale(scale)); }
        public static Matrix CreateTranslation(Vector3 position) { return From(Num.Matrix4x4.CreateTranslation(position.N)); }
        public static void CreateFromQuaternion(ref Quaternion q, out Matrix result) { result = From(Num.Matrix4x4.CreateFromQuaternion(q.N)); }
        public static Matrix CreatePerspectiveFieldOfView(float fieldOfView, float aspectRatio, float near, float far) { return From(Num.Matrix4x4.CreatePerspectiveFieldOfView(fieldOfView, aspectRatio, near, far)); }
        public static Matrix CreateLookAt(Vector3 position, Vector3 target, Vector3 up) { return From(Num.Matrix4x4.CreateLookAt(position.N, target.N, up.N)); }
        public static Matrix CreateOrthographicOffCenter(float left, float right, float bottom, float top, float near, float far) { return From(Num.Matrix4x4.CreateOrthographicOffCenter(left, right, bottom, top, near, far)); }
        public static Matrix Invert(Matrix m) { Num.Matrix4x4 r; Num.Matrix4x4.Invert(m.N, out r); return From(r); }

        public static Matrix operator *(Matrix a, Matrix b) { return From(a.N * b.N); }
    }

    public static class MathHelper
    {
        public const float Pi = MathF.PI;
        public const float PiOver2 = MathF.PI / 2;
        public const float PiOver4 = MathF.PI / 4;

        public static float ToRadians(float degrees) { return degrees * (MathF.PI / 180f); }
    }

    public struct Color
    {
        public byte R, G, B, A;

        public Color(int r, int g, int b) : this(r, g, b, 255) { }
        public Color(int r, int g, int b, int a) { R = (byte)r; G = (byte)g; B = (byte)b; A = (byte)a; }
        public Color(Color rgb, byte a) : this(rgb.R, rgb.G, rgb.B, a) { }

        public static Color White { get { return new Color(255, 255, 255); } }
        public static Color Black { get { return new Color(0, 0, 0); } }
        public static Color Red { get { return new Color(255, 0, 0); } }
        public static Color LightGray { get { return new Color(211, 211, 211); } }
        public static Color LightBlue { get { return new Color(173, 216, 230); } }
    }

    public struct Rectangle
    {
        public int X, Y, Width, Height;
    }

    /// <summary>The volume a view-projection matrix sees.</summary>
    public class BoundingFrustum
    {
        Matrix matrix;

        public BoundingFrustum(Matrix value) { matrix = value; }

        /// <summary>The four near corners, then the four far corners.</summary>
        public Vector3[] GetCorners()
        {
            Matrix inverse = Matrix.Invert(matrix);
            Vector3[] corners = new Vector3[8];
            for (int i = 0; i < 8; i++)
            {
                // Bit 0 of i picks x and bit 1 picks y, so each face runs top-left, top-right,
                // bottom-left, bottom-right, unlike XNA, whose corners go round each face as
                // top-left, top-right, bottom-right, bottom-left.
                Vector4 p = Vector4.Transform(new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? 1 : -1, i < 4 ? 0 : 1), inverse);
                corners[i] = new Vector3(p.X / p.W, p.Y / p.W, p.Z / p.W);
            }
            return corners;
        }
    }
}
