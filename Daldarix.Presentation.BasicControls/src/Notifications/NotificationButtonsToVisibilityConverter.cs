/*
 * Decides whether one button of a notification dialog is shown. The bound value is the dialog's
 * button set and the converter parameter names the button. The result is Visible when that set
 * contains the button and Collapsed otherwise.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Daldarix.Common.Interfaces.UI;

namespace Daldarix.Presentation.BasicControls.Notifications
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public class NotificationButtonsToVisibilityConverter : IValueConverter
    {
        public object Convert
            (
                object value,
                Type targetType,
                object parameter,
                CultureInfo culture
            )
        {
            var notificationButtons = (NotificationButtons)value;
            // The parameter is parsed case-insensitively, so "next" and "Next" both select
            // NotificationResult.Next. Enum.Parse throws for a null parameter or a name that is
            // not a member, and the casts throw if value is not a NotificationButtons or the
            // parameter is not a string.
            var notificationResult = (NotificationResult)Enum.Parse(typeof(NotificationResult), (string)parameter, true);

            switch (notificationResult)
            {
                // OK appears alongside the navigation sets too, not only in the OK and OKCancel
                // sets.
                case NotificationResult.OK:
                    if (
                        notificationButtons == NotificationButtons.OK ||
                        notificationButtons == NotificationButtons.OKCancel ||
                        notificationButtons == NotificationButtons.NextPreviousCancel ||
                        notificationButtons == NotificationButtons.NextCloseCancel)
                    {
                        return Visibility.Visible;
                    }
                    break;

                // Previous is also shown for NextCloseCancel, not just for sets whose
                // names contain Previous.
                case NotificationResult.Previous:
                    if (
                        notificationButtons == NotificationButtons.PreviousCancel ||
                        notificationButtons == NotificationButtons.NextPreviousCancel ||
                        notificationButtons == NotificationButtons.NextCloseCancel)
                    {
                        return Visibility.Visible;
                    }
                    break;

                // Example: parameter "Next" with NextCloseCancel gives Visible; with
                // PreviousCancel it gives Collapsed.
                case NotificationResult.Next:
                    if (
                        notificationButtons == NotificationButtons.NextCancel ||
                        notificationButtons == NotificationButtons.NextPreviousCancel ||
                        notificationButtons == NotificationButtons.NextCloseCancel)
                    {
                        return Visibility.Visible;
                    }
                    break;

                // Cancel is hidden for the OK and Finish sets.
                case NotificationResult.Cancel:
                    if (
                        notificationButtons == NotificationButtons.OKCancel ||
                        notificationButtons == NotificationButtons.NextCancel ||
                        notificationButtons == NotificationButtons.PreviousCancel ||
                        notificationButtons == NotificationButtons.NextPreviousCancel ||
                        notificationButtons == NotificationButtons.NextCloseCancel)
                    {
                        return Visibility.Visible;
                    }
                    break;

                case NotificationResult.Close:
                    if (
                        notificationButtons == NotificationButtons.NextCloseCancel)
                    {
                        return Visibility.Visible;
                    }
                    break;

                // Finish is shown only for the Finish set.
                case NotificationResult.Finish:
                    if (
                        notificationButtons == NotificationButtons.Finish)
                    {
                        return Visibility.Visible;
                    }
                    break;
            }

            // Any other result, and any set not matched above, falls through to Collapsed.
            return Visibility.Collapsed;
        }

        /// <summary>
        /// The conversion is one-way; binding back from a Visibility throws.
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
