/*
 * Links an enum source property to bool targets: each target is true when the source equals the
 * enum member named by its binding parameter, and setting a target true writes that member back.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace Daldarix.Rendering.ApplicationLayer.ImportDialog
{
	[System.Reflection.Obfuscation(Exclude=true)]
	public class EnumToBooleanConverter : IValueConverter 
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			string checkValue = parameter as string;
			if (checkValue == null)
			{
				// Without a member name there is nothing to compare against.
				return DependencyProperty.UnsetValue;
			}

			// No Enum value set
			if (!Enum.IsDefined(value.GetType(), value))
			{
				return DependencyProperty.UnsetValue;
			}

			// Enum.Parse throws ArgumentException if the parameter names no member of the value's
			// enum type.
			return Enum.Parse(value.GetType(), checkValue).Equals(value);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			string enumName = parameter as string;
			if (value is bool && !(bool)value)
			{
				// Clearing a target leaves the source as it is; only the target being set true
				// chooses the value.
				return Binding.DoNothing;
			}
			return (enumName == null) ? DependencyProperty.UnsetValue : Enum.Parse(targetType, enumName);
		}
	}
}
