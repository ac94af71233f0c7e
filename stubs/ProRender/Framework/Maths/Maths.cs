// Stand-in for the ProRender framework's scalar helpers (LANLETRA.ProRender.Framework.Maths.Maths).
using System;

namespace LANLETRA.ProRender.Framework.Maths
{
    public static class Maths
    {
        public static float Lerp(float a, float b, float t) => a + (b - a) * t;

        public static float Clamp(float value, float min, float max) => Math.Max(min, Math.Min(max, value));

        public static float ToDegrees(float radians) => radians * 180f / (float)Math.PI;
    }
}
