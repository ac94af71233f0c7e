// Stand-in for the ProRender framework's linear RGBA colour (LANLETRA.ProRender.Framework.Maths.Color).
using System;
using Daldarix.Common.Base.Types;

namespace LANLETRA.ProRender.Framework.Maths
{
    public struct Color
    {
        public float R;
        public float G;
        public float B;
        public float A;

        public Color(float r, float g, float b, float a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public static Color Black => new Color(0f, 0f, 0f, 1f);
        public static Color White => new Color(1f, 1f, 1f, 1f);

        public static Color FromViz(Color3F color) => new Color(color.R, color.G, color.B, 1f);
        public static Color FromViz(Color4F color) => new Color(color.r, color.g, color.b, color.a);

        /// <summary>
        /// Raises each colour channel to the power gamma; alpha stays.
        /// </summary>
        public Color InvertGamma(float gamma)
            => new Color((float)Math.Pow(R, gamma), (float)Math.Pow(G, gamma), (float)Math.Pow(B, gamma), A);

        public float Max() => Math.Max(R, Math.Max(G, B));

        public Color Clamp(float min, float max)
            => new Color(Maths.Clamp(R, min, max), Maths.Clamp(G, min, max), Maths.Clamp(B, min, max), A);

        public Hsv ToHsv()
        {
            float max = Max();
            float min = Math.Min(R, Math.Min(G, B));
            float delta = max - min;
            float h = 0f;
            if (delta > 0f)
            {
                if (max == R) h = 60f * (((G - B) / delta + 6f) % 6f);
                else if (max == G) h = 60f * ((B - R) / delta + 2f);
                else h = 60f * ((R - G) / delta + 4f);
            }
            return new Hsv { h = h, s = max > 0f ? delta / max : 0f, v = max };
        }

        public static Color operator *(Color c, float f) => new Color(c.R * f, c.G * f, c.B * f, c.A);
    }

    public struct Hsv
    {
        public float h;
        public float s;
        public float v;
    }
}
