/*
 * Converts between RGB colors and an HSV form whose hue is in degrees from 0 up to 360 and whose
 * saturation and value run from 0 to 1. RgbToHsv and HsvToRgb form the round trip. The other
 * methods add a step to one of them, such as inverting the channels or forcing full saturation and
 * value, or call HsvToRgb repeatedly to sample the hue circle. Every Color returned is opaque, and
 * input alpha is ignored.
 */
namespace Daldarix.Presentation.BasicControls.ColorControls
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Media;

    public static class ColorUtilities
    {
        /// <summary>
        /// Tolerance for the floating-point equality checks below.
        /// </summary>
        private const double EPSILON = 0.0001;

        public static ColorHsv RgbToHsv(Color c)
        {
            return RgbToHsv(c.R, c.G, c.B);
        }

        public static ColorHsv RgbToHsv(int r, int g, int b)
        {
            var h = 0d;

            double min = Math.Min(Math.Min(r, g), b);
            double v = Math.Max(Math.Max(r, g), b);
            var delta = v - min;

            // Black (largest channel 0) gets saturation 0, which also avoids dividing by zero.
            var s = Math.Abs(v - 0) < EPSILON ? 0 : delta / v;

            if (Math.Abs(s - 0) < EPSILON)
                h = 0;
            else {
                // The hue formula is picked by which channel is largest. For example, with
                // (255,128,0) red is largest and delta is 255, so h = 128/255 * 60, about 30
                // degrees.
                if (Math.Abs(r - v) < EPSILON) {
                    h = (g - b) / delta;
                }
                else if (Math.Abs(g - v) < EPSILON) {
                    h = 2 + (b - r) / delta;
                }
                else if (Math.Abs(b - v) < EPSILON) {
                    h = 4 + (r - g) / delta;
                }

                h *= 60;
                if (h < 0) h += 360;
            }

            // Value is rescaled from the 0-255 channel range to 0-1, while saturation is already a
            // ratio.
            return new ColorHsv(h, s, v / 255);
        }

        public static Color HsvToInverseRgb(double h, double s, double v)
        {
            var c = HsvToRgb(h, s, v);
            var red = 255.0f - c.R;
            var green = 255.0f - c.G;
            var blue = 255.0f - c.B;
            return Color.FromRgb((byte)red, (byte)green, (byte)blue);
        }

        public static Color HsvToRgb(ColorHsv c)
        {
            return c != null
                       ? HsvToRgb(c.H, c.S, c.V)
                       : Colors.Black;
        }

        public static Color HsvToRgb(double h, double s, double v)
        {
            double r, g, b;

            if (Math.Abs(s - 0) < EPSILON) {
                r = v;
                g = v;
                b = v;
            }
            else {
                // Hue 360 wraps to sector 0; any other hue becomes a sector index plus a fraction.
                // For example, 90 gives i = 1 and f = 0.5, so with s = v = 1 we get p = 0 and q =
                // t = 0.5, and case 1 yields (0.5, 1, 0).
                h = Math.Abs(h - 360) < EPSILON ? 0 : h / 60;

                var i = (int)Math.Truncate(h);
                var f = h - i;

                var p = v * (1 - s);
                var q = v * (1 - s * f);
                var t = v * (1 - s * (1 - f));

                switch (i)
                {
                    case 0:
                        r = v;
                        g = t;
                        b = p;
                        break;
                    case 1:
                        r = q;
                        g = v;
                        b = p;
                        break;
                    case 2:
                        r = p;
                        g = v;
                        b = t;
                        break;
                    case 3:
                        r = p;
                        g = q;
                        b = v;
                        break;
                    case 4:
                        r = t;
                        g = p;
                        b = v;
                        break;
                    // Covers sector 5, hues from 300 up to 360.
                    default:
                        r = v;
                        g = p;
                        b = q;
                        break;
                }
            }

            // Channels are truncated, so 0.5 becomes 127.
            return Color.FromArgb(255, (byte)(r * 255), (byte)(g * 255), (byte)(b * 255));
        }

        public static List<Color> GenerateHsvSpectrum()
        {
            var colors = new List<Color>(8);
            // Samples hues 0 to 336 in 12-degree steps at full saturation and value, then red
            // again so the last entry closes the circle: 30 colors in all.
            for (var i = 0; i < 29; i++)
            {
                colors.Add(HsvToRgb((double)(i * 12), 1, 1));
            }
            colors.Add(HsvToRgb(0, 1, 1));

            return colors;
        }

        public static Color ColorHue(Color c)
        {
            // A gray has hue 0 and so maps to pure red.
            var hue = HsvConverters.HueFromColor(c);
            return HsvToRgb(hue, 1, 1);
        }

        private static byte Clamp(double d)
        {
            return d < 0 ? (byte)0 : d > 255 ? (byte)255 : (byte)(d + .5);
        }
    }
}
