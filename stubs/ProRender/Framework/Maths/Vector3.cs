// Stand-in for the ProRender framework's 3D vector (LANLETRA.ProRender.Framework.Maths.Vector3).
using System;
using Daldarix.Common.Base.Types;

namespace LANLETRA.ProRender.Framework.Maths
{
    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Vector3 Zero => new Vector3(0f, 0f, 0f);
        public static Vector3 YAxis => new Vector3(0f, 1f, 0f);
        public static Vector3 ZAxis => new Vector3(0f, 0f, 1f);

        public static Vector3 FromViz(Float3 v) => new Vector3(v.x, v.y, v.z);

        public float Length => (float)Math.Sqrt(X * X + Y * Y + Z * Z);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.X, -a.Y, -a.Z);
    }
}
