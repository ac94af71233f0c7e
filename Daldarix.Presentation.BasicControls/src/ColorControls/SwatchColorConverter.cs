/*
 * WPF binding converters that present a Swatch as its Color, as a SolidColorBrush, or as its name
 * text. For input of the wrong type, the color and brush converters return
 * DependencyProperty.UnsetValue, which the binding treats as no value.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Daldarix.Presentation.BasicControls.ColorControls
{
    public class SwatchColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Swatch swatch)
            {
                return swatch.Color;
            }
            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Color color)
            {
                // Builds a new swatch named by the color's hex string, so the original swatch name
                // is not carried back.
                return Swatch.FromColor(color);
            }
            return DependencyProperty.UnsetValue;
        }
    }

    public class SwatchSolidColorBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Swatch swatch)
            {
                // A new brush is created for every conversion.
                return new SolidColorBrush(swatch.Color);
            }
            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is SolidColorBrush solidColorBrush)
            {
                return Swatch.FromColor(solidColorBrush.Color);
            }
            return DependencyProperty.UnsetValue;
        }
    }

    public class SwatchNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null swatch and a null name both display as an empty string.
            if (value == null)
                return "";
            // A value that is not a Swatch throws here.
            Swatch swatch = (Swatch)value;
            if (swatch.Name != null)
                return swatch.Name;
            else
                return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string newName = (string)value;
            return new Swatch();
        }
    }
}
