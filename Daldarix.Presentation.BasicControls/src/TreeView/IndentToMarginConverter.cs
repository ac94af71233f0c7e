/*
 * Turns a bound indent into a Thickness with only the left side set. For example, 19.0 becomes
 * 19,0,0,0, which shifts content right.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Data;

namespace Daldarix.Presentation.BasicControls.TreeView
{
    [Obfuscation(Exclude = true)]
    public class IndentToMarginConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
                              System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed double, or the cast throws.
            return new Thickness((double)value, 0, 0, 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
