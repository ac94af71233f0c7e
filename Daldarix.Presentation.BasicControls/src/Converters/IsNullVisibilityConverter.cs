using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Daldarix.Presentation.BasicControls.Converters
{
    /// <summary>
    /// Shows an element while the bound value is null, e.g. a hint standing in for a missing
    /// editor.
    /// </summary>
    public class IsNullVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
