// Stand-in for the ProRender framework's 2D vector (LANLETRA.ProRender.Framework.Maths.Vector2).
using System;

namespace LANLETRA.ProRender.Framework.Maths
{
    public struct Vector2
    {
        public float X;
        public float Y;

        public Vector2(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float Length => (float)Math.Sqrt(X * X + Y * Y);

        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.X - b.X, a.Y - b.Y);
    }
}
