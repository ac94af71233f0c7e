/*
 * Combines two bound boolean values with a logical OR for a multi-binding, giving true if either
 * one is true.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Daldarix.Rendering.ApplicationLayer.ImportDialog
{
    public class MultiBooleanOrConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Only the first two values are read. A null or unset entry, which occurs while
            // bindings are still resolving, yields null instead of a boolean, and a non-bool value
            // fails the cast.
            if (values[0] == null || values[1] == null)
            {
                return null;
            }
            if (values[0] == DependencyProperty.UnsetValue || values[1] == DependencyProperty.UnsetValue)
            {
                return null;
            }
            var value1 = (bool)values[0];
            var value2 = (bool)values[1];
            return value1 || value2;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
