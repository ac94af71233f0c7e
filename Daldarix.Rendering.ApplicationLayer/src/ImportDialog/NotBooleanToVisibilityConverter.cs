/*
 * Turns a boolean into a visibility with the sense reversed: false shows the element and true
 * collapses it, removing it from layout. A null or non-bool value fails the cast.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Data;

namespace Daldarix.Rendering.ApplicationLayer.ImportDialog
{
    [Obfuscation(Exclude = true)]
    public class NotBooleanToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (((bool)value) == false ? Visibility.Visible : Visibility.Collapsed);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
