/*
 * Fast approximations of normalization, square root, inverse square root, asin and acos, plus
 * smoothstep easing and bilinear colour blending, built on Float3 and Color3F. The bit-level
 * routines reinterpret a float's IEEE 754 bits as an int through FloatIntUnion, and NormalizeFast
 * depends on FastInvSqrt.
 */
using System;
using System.Runtime.InteropServices;
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Graphics.SunSky
{
    public static class SMath
    {
        public static Float3 Cross(Float3 a, Float3 b)
        {
            return Float3.Cross(a, b);
        }

        public static float Dot(Float3 a, Float3 b)
        {
            return Float3.Dot(a, b);
        }

        public static Float3 NormalizeFast(Float3 v)
        {
            // Scales by the inverse square root of the squared length, so no true square root or
            // division is taken.
            float m2 = v.Magnitude2();
            float m2_inv = FastInvSqrt(m2);
            return Float3.Scale(v, m2_inv);
        }

        // Normalize
        public static Float3 Normalize(Float3 v)
        {
            return Float3.Normalize(v);
        }

        public static float Smoothstep(float a, float b, float x)
        {
            // The reciprocal is computed once, so callers doing many lookups over a fixed range
            // can pass it to the overload below.
            float baRatio = 1 / (b - a);
            return Smoothstep(a, b, baRatio, x);
        }

        public static float Smoothstep(float a, float b, float baRatio, float x)
        {
            if (x < a)
            {
                return 0;
            }

            if (x > b)
            {
                return 1;
            }

            // Maps x into 0..1 before the cubic; for a=0, b=2, x=1 this gives t=0.5 and a result
            // of 0.25*2=0.5.
            x = (x - a) * baRatio;
            return (x * x) * (3 - 2 * x);
        }

        public static float Smootherstep(float a, float b, float x)
        {
            if (x < a)
            {
                return 0;
            }

            if (x > b)
            {
                return 1;
            }

            x = (x - a) / (b - a);
            return (x * x * x) * (x * ((x * 6) - 15) + 10);
        }

        // Square bilerp interpolation gradient.
        public static Color3F Blerp(
            Color3F bottomLeft, Color3F bottomRight,
            Color3F topLeft, Color3F topRight,
            float x1, float x2, float y1, float y2,
            float xyRatio,
            float x, float y)
        {

            var bx2luDiff = x2 - x;
            var by2luDiff = y2 - y;
            var byluDiff = y - y1;
            var bxluDiff = x - x1;

            // Each corner is weighted by the area of the opposite sub-rectangle, and xyRatio
            // divides by the total area; at x=x1, y=y1 only bottomLeft has weight, and its weight
            // becomes exactly 1.
            return ((
                (bottomLeft * bx2luDiff * by2luDiff)
                + (bottomRight * bxluDiff * by2luDiff)
                + (topLeft * bx2luDiff * byluDiff)
                + (topRight * bxluDiff * byluDiff)) * xyRatio);
        }

        public static Color3F Blerp(
            Color3F bottomLeft, Color3F bottomRight,
            Color3F topLeft, Color3F topRight,
            float x1, float x2, float y1, float y2,
            float x, float y)
        {
            // x1, x2, y1, y2 are the corners of the square.
            var xyRatio = 1f / ((x2 - x1) * (y2 - y1));
            return Blerp(bottomLeft, bottomRight, topLeft, topRight, x1, x2, y1, y2, xyRatio, x, y);
        }

        public static float FastAsin(float x)
        {
            // Clamps near ±1, where the rational fit is not used, to ±π/2.
            if (Math.Abs(x) >= 0.999f) return 1.5707964f * Math.Sign(x); // NaN fix

            float sign = x < 0 ? -1f : 1f;
            x = Math.Abs(x);
            float y = 2 * x - 1;
            float y2 = y * y;
            float y3 = y2 * y;
            return sign * ((((0.56891114f - (0.2644381f * x)) - (0.42126116f * y2)) +
                     (0.14756224f * y3)) /
                    ((((2.0060222f - (2.3436852f * x)) + (0.33164066f * y2)) + (0.026071357f * y3))));
        }

        /// <summary>
        /// Uses acos(x) = π/2 − asin(x).
        /// </summary>
        public static float FastAcos(float x) => 1.5707964f - FastAsin(x);

        public static float Acos(float x)
        {
            float negate = x < 0 ? 1 : 0;
            x = System.Math.Abs(x);
            float ret = -0.0187293f;
            ret *= x;
            ret += 0.0742610f;
            ret *= x;
            ret -= 0.2121144f;
            ret *= x;
            ret += 1.5707288f;
            ret *= FastSqrt(1.0f - x);
            // For negative input this flips ret's sign and the next line adds π, giving acos(-x) =
            // π − acos(x); x=-1 yields π.
            ret -= 2 * negate * ret;
            return negate * (float)Math.PI + ret;
        }

        public static float FastSqrt(float x)
        {
            if (x == 0)
                return 0;
            FloatIntUnion u;
            // C# tracks definite assignment per field, so i must be written before it can be read
            // after f is set.
            u.i = 0;
            u.f = x;
            // Subtracting 1<<23 lowers the exponent by one, the shift halves the bits and adding
            // 1<<29 restores the bias; 4.0f (0x40800000) becomes 0x40000000, exactly 2.0f.
            u.i -= 1 << 23;
            u.i >>= 1;
            u.i += 1 << 29;
            return u.f;
        }

        public static float FastInvSqrt(float x)
        {
            FloatIntUnion u;
            u.i = 0;
            u.f = x;
            u.i = 0x5f3759df - (u.i >> 1);
            float xhalf = 0.5f * x;
            // Each line is one Newton-Raphson step refining the bit-trick estimate of 1/sqrt(x).
            u.f *= 1.5f - xhalf * u.f * u.f;
            u.f *= 1.5f - xhalf * u.f * u.f;
            return u.f;
        }

        // Type punning.
        [StructLayout(LayoutKind.Explicit)]
        private struct FloatIntUnion
        {
            /// <summary>
            /// Both fields share offset 0, so writing one and reading the other reinterprets the
            /// same four bytes.
            /// </summary>
            [FieldOffset(0)] public float f;
            [FieldOffset(0)] public int i;
        }
    }
}
