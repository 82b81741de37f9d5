// Stand-in for the script hook's GTA.Math.Vector3: a plain 3D vector with the members the mod calls.
using System;

namespace GTA.Math
{
    public struct Vector3
    {
        public float X, Y, Z;

        public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }

        public static Vector3 Zero => new Vector3();

        public float Length() => (float)System.Math.Sqrt(X * X + Y * Y + Z * Z);

        public float DistanceTo(Vector3 other) => (this - other).Length();

        /// <summary>The angle between two vectors, in degrees.</summary>
        public static float Angle(Vector3 from, Vector3 to)
        {
            float lengths = from.Length() * to.Length();
            if (lengths == 0f) return 0f;
            double cos = (from.X * to.X + from.Y * to.Y + from.Z * to.Z) / lengths;
            return (float)(System.Math.Acos(System.Math.Max(-1.0, System.Math.Min(1.0, cos))) * 180.0 / System.Math.PI);
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.X, -a.Y, -a.Z);
        public static Vector3 operator *(Vector3 a, float s) => new Vector3(a.X * s, a.Y * s, a.Z * s);

        /// <summary>
        /// This prints "(x y z)" with at most two decimals. The hook's Vector3 prints labelled
        /// "X:", "Y:" and "Z:" values instead.
        /// </summary>
        public override string ToString() => FormattableString.Invariant($"({X:0.##} {Y:0.##} {Z:0.##})");
    }
}
