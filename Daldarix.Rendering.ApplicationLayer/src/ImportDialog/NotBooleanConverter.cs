/*
 * Negates a bound boolean in both directions, so a two-way binding shows the opposite of a flag
 * and writes the opposite back; a null or non-bool value fails the cast.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Windows.Data;

namespace Daldarix.Rendering.ApplicationLayer.ImportDialog
{
    [Obfuscation(Exclude = true)]
    public class NotBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }
    }
}
