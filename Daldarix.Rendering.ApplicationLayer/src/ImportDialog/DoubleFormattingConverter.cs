/*
 * Binds doubles to text: Convert rounds the value to the number of decimal places given as the
 * binding parameter, and ConvertBack parses the edited text back to a double with the binding
 * culture.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace Daldarix.Rendering.ApplicationLayer.ImportDialog
{
	[System.Reflection.Obfuscation(Exclude=true)]
	public class DoubleFormattingConverter : IValueConverter 
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			int decimalPlaces;
			if (!int.TryParse(parameter as string, NumberStyles.Any,
				 culture, out decimalPlaces))
			{
				// A missing or non-numeric parameter leaves the value unformatted.
				return value;
			}

			string format = "";
			for (int decimalPlace = 0; decimalPlace < decimalPlaces; ++ decimalPlace)
			{
				format += "0";
			}

			// A parameter of "2" gives "{0:0.00}", so 3.14159 shows as 3.14; zero or a negative
			// count gives "{0:0}", a whole number.
			format = string.IsNullOrEmpty(format) ? "{0:0}" : "{0:0." + format + "}";
			return string.Format(culture, format, value);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return double.Parse(value.ToString(), culture);
		}
	}
}
