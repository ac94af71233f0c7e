/*
 * Picks the border colour of a notification from its icon kind, as a WPF value converter that
 * works in one direction only.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using Daldarix.Common.Interfaces.UI;

namespace Daldarix.Presentation.BasicControls.Notifications
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public class NotificationIconToBorderBrushConverter : IValueConverter
    {
        public object Convert
            (
                object value,
                Type targetType,
                object parameter,
                CultureInfo culture
            )
        {
            // Each known icon gets a new opaque SolidColorBrush on every call. Question and Info
            // share one colour, and Hint and None share another. A value that is not a
            // NotificationIcon makes the cast throw.
            switch ((NotificationIcon)value)
            {
                case NotificationIcon.Question:
                    return new SolidColorBrush(Color.FromArgb(255, 131, 227, 86));

                case NotificationIcon.Error:
                    return new SolidColorBrush(Color.FromArgb(255, 213, 27, 27));

                case NotificationIcon.Hint:
                    return new SolidColorBrush(Color.FromArgb(255, 240, 189, 42));

                case NotificationIcon.Info:
                    return new SolidColorBrush(Color.FromArgb(255, 131, 227, 86));

                case NotificationIcon.None:
                    return new SolidColorBrush(Color.FromArgb(255, 240, 189, 42));

                // An integer outside the named members lands here and gets the shared white brush.
                default:
                    return Brushes.White;
            }
        }

        /// <summary>
        /// Only the forward direction is supported.
        /// </summary>
        public object ConvertBack
            (
                object value,
                Type targetType,
                object parameter,
                CultureInfo culture
            )
        {
            throw new NotImplementedException();
        }
    }
}
