// Stand-in for PresentationCore (WPF), which Mono lacks: reads the colour text 074's swatches and 052's swatch palette readers hand it: "#RGB", "#ARGB", "#RRGGBB", "#AARRGGBB" and colour names (through System.Drawing's named colours).
using System.Globalization;

namespace System.Windows.Media
{
	public class ColorConverter
	{
		public static object ConvertFromString(string value)
		{
			if (value == null)
			{
				return null;
			}
			string text = value.Trim();
			if (text.StartsWith("#", StringComparison.Ordinal))
			{
				string digits = text.Substring(1);
				if (digits.Length == 3 || digits.Length == 4)
				{
					var expanded = new Text.StringBuilder();
					foreach (char digit in digits)
					{
						expanded.Append(digit).Append(digit);
					}
					digits = expanded.ToString();
				}
				if ((digits.Length == 6 || digits.Length == 8) && uint.TryParse(digits, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint argb))
				{
					if (digits.Length == 6)
					{
						argb |= 0xFF000000;
					}
					return Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
				}
				throw new FormatException($"Token is not valid: {value}");
			}
			var named = Drawing.Color.FromName(text);
			if (!named.IsKnownColor)
			{
				throw new FormatException($"Token is not valid: {value}");
			}
			return Color.FromArgb(named.A, named.R, named.G, named.B);
		}
	}
}
