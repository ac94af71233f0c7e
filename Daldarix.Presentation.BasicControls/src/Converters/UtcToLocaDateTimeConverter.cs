using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Daldarix.Presentation.BasicControls.Converters
{
    /// <summary>
    /// Shows a time stored in UTC as local time, and reads a local time back as UTC; anything that
    /// is no date is left unset.
    /// </summary>
    public class UtcToLocaDateTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is DateTime dateTime ? (object)DateTime.SpecifyKind(dateTime, DateTimeKind.Utc).ToLocalTime() : DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is DateTime dateTime ? (object)dateTime.ToUniversalTime() : DependencyProperty.UnsetValue;
        }
    }
}
