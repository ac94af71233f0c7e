using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Daldarix.Presentation.BasicControls.Converters
{
    /// <summary>
    /// Hands a TimeSpan on as it is, so the binding's StringFormat formats it, and reads typed
    /// text back as a TimeSpan, e.g. "1.02:30" as one day, two hours and thirty minutes.
    /// </summary>
    public class TimeSpanToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            TimeSpan result;
            return TimeSpan.TryParse(value as string, culture, out result) ? (object)result : DependencyProperty.UnsetValue;
        }
    }
}
