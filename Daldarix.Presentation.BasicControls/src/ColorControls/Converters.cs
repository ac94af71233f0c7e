/*
 * Converts WPF colors to and from CMYK and HSV, and from HSL. Every component is a fraction from 0
 * to 1 except the HSV hue, which is in degrees. The HSV methods hand the work to ColorUtilities
 * and copy its result into a SimpleColorHsv, so each edit of one component runs as read, modify,
 * convert back. Each single-component getter performs a full conversion and keeps one field.
 * Results are opaque, and input alpha is ignored.
 */
namespace Daldarix.Presentation.BasicControls.ColorControls
{
    using System.Windows.Media;

    public static class CmykConverters
    {
        private const double EPSILON = 0.0001;

        public static double CyanFromColor(Color color)
        {
            return ColorToCmyk(color).C;
        }

        public static double MagentaFromColor(Color color)
        {
            return ColorToCmyk(color).M;
        }

        public static double YellowFromColor(Color color)
        {
            return ColorToCmyk(color).Y;
        }

        public static double BlackFromColor(Color color)
        {
            return ColorToCmyk(color).K;
        }

        public static SimpleColorCmyk ColorToCmyk(Color c)
        {
            return ColorToCmyk(c.R, c.G, c.B);
        }

        public static SimpleColorCmyk ColorToCmyk(byte r, byte g, byte b)
        {
            SimpleColorCmyk cmyk = new SimpleColorCmyk();
            double rd = r / 255.0;
            double gd = g / 255.0;
            double bd = b / 255.0;

            // K is one minus the brightest channel, so K reaches 1 only for black.
            cmyk.K = System.Math.Min(System.Math.Min(1 - rd, 1 - gd), 1 - bd);

            // Pure black would make the divisor below zero, so C, M and Y are set to 0 instead.
            if (System.Math.Abs(cmyk.K - 1) < EPSILON)
            {
                cmyk.C = 0;
                cmyk.M = 0;
                cmyk.Y = 0;
            }
            else
            {
                float denominator = 1 / ((float)1 - (float)cmyk.K);

                // Each ink is that channel's darkness beyond K, rescaled by 1/(1-K). For example,
                // (255,128,0) gives K = 0, C = 0, M about 0.5 and Y = 1.
                cmyk.C = (1 - rd - cmyk.K) * denominator;
                cmyk.M = (1 - gd - cmyk.K) * denominator;
                cmyk.Y = (1 - bd - cmyk.K) * denominator;
            }

            return cmyk;
        }

        public static Color ColorFromCMYK(double c, double m, double y, double k)
        {
            // Starting from White supplies an opaque alpha of 255. For example, c = 1 with m = y =
            // k = 0 gives red 0 and green and blue 1, which is cyan (0, 255, 255).
            Color color = Colors.White;

            // Convert amounts of CMYK to amounts of RGB.
            double red = 1 - (c * (1 - k) + k);
            double green = 1 - (m * (1 - k) + k);
            double blue = 1 - (y * (1 - k) + k);

            // Convert the fractions of red, green, and blue to 8-bit values.
            color.R = (byte)(Clamp(red, 0, 1) * 255);
            // Clamping to 0..1 before scaling keeps out-of-range inputs from overflowing the byte
            // cast; fractions are truncated.
            color.G = (byte)(Clamp(green, 0, 1) * 255);
            color.B = (byte)(Clamp(blue, 0, 1) * 255);

            return color;
        }

        private static double Clamp(double v, double min, double max)
        {
            if (v < min) return min;
            if (v > max) return max;
            return v;
        }
    }

    public static class HsvConverters
    {
        public static double HueFromColor(Color c)
        {
            return ColorToHsv(c).H;
        }

        public static double SaturationFromColor(Color c)
        {
            return ColorToHsv(c).S;
        }

        public static double ValueFromColor(Color c)
        {
            return ColorToHsv(c).V;
        }

        public static Color ColorFromHSV(SimpleColorHsv hsvColor)
        {
            return ColorUtilities.HsvToRgb(hsvColor.H, hsvColor.S, hsvColor.V);
        }

        public static Color ColorFromHSV(double h, double s, double v)
        {
            return ColorUtilities.HsvToRgb(h, s, v);
        }

        public static SimpleColorHsv ColorToHsv(Color c)
        {
            return ColorToHsv(c.R, c.G, c.B);
        }

        public static SimpleColorHsv ColorToHsv(int r, int g, int b)
        {
            var hsv = ColorUtilities.RgbToHsv(r, g, b);
            return new SimpleColorHsv(hsv.H, hsv.S, hsv.V);
        }

        public static Color ColorChangeHue(Color c, double hue)
        {
            var hsvColor = ColorToHsv(c);
            hsvColor.H = hue;
            return ColorFromHSV(hsvColor);
        }

        public static Color ColorChangeSaturation(Color c, double saturation, double? alternativeHue = null)
        {
            var hsvColor = ColorToHsv(c);
            // A gray has hue 0 from RgbToHsv, so raising its saturation would tint it red.
            // Whenever the color is not fully saturated, the supplied hue replaces the stored one
            // first.
            if (alternativeHue.HasValue && hsvColor.S < 1)
            {
                hsvColor.H = alternativeHue.Value;
            }
            hsvColor.S = saturation;
            return ColorFromHSV(hsvColor);
        }

        public static Color ColorChangeValue(Color c, double value)
        {
            var hsvColor = ColorToHsv(c);
            hsvColor.V = value;
            return ColorFromHSV(hsvColor);
        }

        #region HSL COnverters

        /// <summary>
        /// Hue here is a fraction of the circle from 0 to 1, not degrees, since the channels are
        /// sampled at h plus and minus one third. Zero lightness returns black.
        /// </summary>
        public static Color ColorFromHSL(double h, double s, double l)
        {
            double fR = 0.0;
            double fG = 0.0;
            double fB = 0.0;
            double fC = 0.0;
            double fX = 0.0;

            // Convert HSL Color to RGB
            // Algorithm From : http://support.microsoft.com/kb/29240
            if (l != 0)
            {
                if (s == 0)
                {
                    // Zero saturation gives a gray at the lightness level.
                    fB = fC = fG = fR = l;
                }
                else
                {
                    if (l < 0.5)
                    {
                        fC = l * (1 + s);
                    }
                    else
                    {
                        fC = l + s - l * s;
                    }
                    // fC and fX are the highest and lowest channel levels. For example, h = 0, s =
                    // 1, l = 0.5 gives fC = 1 and fX = 0, and the components below resolve to red
                    // (255, 0, 0).
                    fX = 2 * l - fC;

                    fR = GetColorComponent(fX, fC, h + 1d / 3d);
                    fG = GetColorComponent(fX, fC, h);
                    fB = GetColorComponent(fX, fC, h - 1d / 3d);
                }
            }

            Color color = Color.FromArgb(255, (byte)(fR * 255), (byte)(fG * 255), (byte)(fB * 255));

            return color;
        }

        /// <summary>
        /// Computes one channel from the low level temp1, the high level temp2 and a hue position
        /// temp3 shifted for that channel. The position is first brought into 0..1 by adding or
        /// subtracting one. The channel then rises over the first sixth, holds at the high level to
        /// one half, falls until two thirds, and stays low after that.
        /// </summary>
        private static double GetColorComponent(double temp1, double temp2, double temp3)
        {
            if (temp3 < 0)
                temp3 += 1.0;
            else if (temp3 > 1)
                temp3 -= 1.0;

            if (temp3 < 1.0 / 6.0)
                return temp1 + (temp2 - temp1) * 6.0 * temp3;
            else if (temp3 < 0.5)
                return temp2;
            else if (temp3 < 2.0 / 3.0)
                return temp1 + ((temp2 - temp1) * ((2.0 / 3.0) - temp3) * 6.0);
            else
                return temp1;
        }

        #endregion
    }
}
