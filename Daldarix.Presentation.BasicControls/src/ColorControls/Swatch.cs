/*
 * Represents one named color in a palette, with static helpers that convert between colors and
 * six-digit hex strings and build swatches from either. A swatch built from a color alone is named
 * by its hex string.
 */
using Daldarix.Common.Base.General;
using System;
using System.Text.RegularExpressions;
using System.Windows.Media;

namespace Daldarix.Presentation.BasicControls.ColorControls
{
    public sealed class Swatch : BindableObject, ICloneable
    {
        /// <summary>
        /// Accepts # followed by three or six hex digits, e.g. #F00 or #FF0000, with no alpha
        /// digits.
        /// </summary>
        public static Regex HexColorRegex { get; } = new Regex(@"^#(?:[0-9a-fA-F]{3}){1,2}$");

        public static string HashTag { get; } = "#";

        public static string ColorToHexColorString(Color color)
        {
            // Leaves out alpha and the # sign: R 255, G 0, B 128 gives FF0080.
            return $"{color.R:X2}{color.G:X2}{color.B:X2}";
        }

        /// <summary>
        /// Adds a missing # before validating, so FF0080 and #FF0080 both parse; blank, malformed
        /// or unconvertible input gives White, e.g. 12345 has five digits and fails the pattern.
        /// </summary>
        public static Color HexColorStringToColor(string hexColorString)
        {
            if (string.IsNullOrWhiteSpace(hexColorString))
            {
                return Colors.White;
            }

            if (!hexColorString.StartsWith(HashTag))
            {
                hexColorString = hexColorString.Insert(0, HashTag);
            }

            if (!HexColorRegex.IsMatch(hexColorString))
            {
                return Colors.White;
            }

            var convertedFromString = ColorConverter.ConvertFromString(hexColorString);
            return convertedFromString is Color color ? color : Colors.White;
        }

        public static Swatch FromColorAndName(Color color, string name)
        {
            return new Swatch { Color = color, Name = name };
        }

        public static Swatch FromColor(Color color)
        {
            return FromColorAndName(color, ColorToHexColorString(color));
        }

        public static Swatch FromHexColorString(string hexColorString)
        {
            return FromColor(HexColorStringToColor(hexColorString));
        }

        public Color Color { get; set; } = Colors.White;
        public string Name { get; set; } = string.Empty;

        public Swatch()
        {

        }
        /// <summary>
        /// Copies both values; Color is a struct and strings are immutable, so the clone shares
        /// nothing changeable with this swatch.
        /// </summary>
        public object Clone()
        {
            return new Swatch
            {
                Color = this.Color,
                Name = this.Name
            };
        }
    }
}
