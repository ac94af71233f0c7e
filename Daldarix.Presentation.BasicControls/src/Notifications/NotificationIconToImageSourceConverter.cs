/*
 * Picks the icon image of a notification from its icon kind by looking it up in the application's
 * resources. The conversion works in one direction only.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Daldarix.Common.Interfaces.UI;

namespace Daldarix.Presentation.BasicControls.Notifications
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public class NotificationIconToImageSourceConverter : IValueConverter
    {
        public object Convert
            (
                object value,
                Type targetType,
                object parameter,
                CultureInfo culture
            )
        {
            // Hint, Info and None all use the InfoIcon resource. FindResource throws if the key is
            // missing from the application's resources, and as yields null if the resource found
            // is not an ImageSource.
            switch ((NotificationIcon)value)
            {
                case NotificationIcon.Question:
                    return Application.Current.FindResource("QuestionIcon") as System.Windows.Media.ImageSource;

                case NotificationIcon.Error:
                    return Application.Current.FindResource("ErrorIcon") as System.Windows.Media.ImageSource;

                case NotificationIcon.Hint:
                    return Application.Current.FindResource("InfoIcon") as System.Windows.Media.ImageSource;

                case NotificationIcon.Info:
                    return Application.Current.FindResource("InfoIcon") as System.Windows.Media.ImageSource;

                case NotificationIcon.None:
                    return Application.Current.FindResource("InfoIcon") as System.Windows.Media.ImageSource;

                // An unnamed enum value gives a null image source.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Binding back throws.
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
