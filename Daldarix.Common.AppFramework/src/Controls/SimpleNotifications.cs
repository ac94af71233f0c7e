/*
 * Implements INotifications with a WPF MessageBox. The requested buttons and icon are translated
 * into WPF values, and the box is shown with a fixed caption. The button the user pressed is then
 * translated back into a NotificationResult. The three static converters hold all of the mapping
 * between the two sets of enums.
 */
using System;
using Daldarix.Common.Base.Help;
using Daldarix.Common.Interfaces.UI;
using MessageBox = System.Windows.MessageBox;

namespace Daldarix.Common.AppFramework.Controls
{
    public class SimpleNotifications : INotifications
    {
        /// <summary>
        /// Maps each of the four NotificationButtons values to the WPF value of the same name; any
        /// other value throws ArgumentOutOfRangeException naming the buttons parameter.
        /// </summary>
        private static System.Windows.MessageBoxButton ConvertButtons(NotificationButtons buttons)
        {
            switch (buttons)
            {
                case NotificationButtons.OK:
                    return System.Windows.MessageBoxButton.OK;
                case NotificationButtons.OKCancel:
                    return System.Windows.MessageBoxButton.OKCancel;
                case NotificationButtons.YesNo:
                    return System.Windows.MessageBoxButton.YesNo;
                case NotificationButtons.YesNoCancel:
                    return System.Windows.MessageBoxButton.YesNoCancel;
                default:
                    throw new ArgumentOutOfRangeException("buttons", "Unhandled NotificationButtons");
            }
        }

        /// <summary>
        /// Maps the four WPF results that the supported button sets can produce;
        /// MessageBoxResult.None, or any other value, reaches the default branch and throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private static NotificationResult ConvertResult(System.Windows.MessageBoxResult result)
        {
            switch (result)
            {
                case System.Windows.MessageBoxResult.OK:
                    return NotificationResult.OK;
                case System.Windows.MessageBoxResult.Cancel:
                    return NotificationResult.Cancel;
                case System.Windows.MessageBoxResult.Yes:
                    return NotificationResult.Yes;
                case System.Windows.MessageBoxResult.No:
                    return NotificationResult.No;
                default:
                    throw new ArgumentOutOfRangeException("result", "Unhandled NotificationResult");
            }
        }

        /// <summary>
        /// Unlike the other two converters this never throws: an icon outside the four handled
        /// values gives a box with no image.
        /// </summary>
        private static System.Windows.MessageBoxImage ConvertIcon(NotificationIcon icon)
        {
            switch (icon)
            {
                case NotificationIcon.Warning:
                    return System.Windows.MessageBoxImage.Warning;
                case NotificationIcon.Error:
                    return System.Windows.MessageBoxImage.Error;
                case NotificationIcon.Question:
                    return System.Windows.MessageBoxImage.Question;
                case NotificationIcon.Information:
                    return System.Windows.MessageBoxImage.Information;
                default:
                    return System.Windows.MessageBoxImage.None;
            }
        }

        /// <summary>
        /// Both converters run as arguments before MessageBox.Show, so unsupported buttons throw
        /// before anything is displayed. The type must not be null because its Icon is read. The
        /// call blocks until the user closes the box. For example, YesNo with a Question icon shows
        /// Yes and No buttons, and pressing No returns MessageBoxResult.No, which ConvertResult
        /// turns into NotificationResult.No.
        /// </summary>
        public NotificationResult Show(string message, NotificationButtons buttons, INotificationType type)
        {
            // The caption is the same fixed string for every message; only the message text varies
            // from call to call.
            var result = MessageBox.Show(message, "Scene Studio", ConvertButtons(buttons), ConvertIcon(type.Icon));
            return ConvertResult(result);
        }

        public INotificationResults Show(string message, NotificationButtons notificationButtons, INotificationType notificationType, NotificationOptions notificationOptions)
        {
            throw new NotImplementedException();
        }

        public INotificationResults Show(string header, string message, NotificationButtons notificationButtons, INotificationType notificationType)
        {
            throw new NotImplementedException();
        }

        public INotificationResults Show(string message, string linkText, string link, string linkText2, string link2, NotificationButtons notificationButtons, INotificationType notificationType, NotificationOptions notificationOptions)
        {
            throw new NotImplementedException();
        }

        public INotificationResults ShowWithDetails(string message, string details, NotificationButtons notificationButtons, INotificationType notificationType)
        {
            throw new NotImplementedException();
        }

        public INotificationResults Show(string message, NotificationButtons notificationButtons, INotificationType notificationType, string callerId)
        {
            throw new NotImplementedException();
        }

        public INotificationResults Show(string message, NotificationButtons notificationButtons, INotificationType notificationType, NotificationOptions notificationOptions, string callerId)
        {
            throw new NotImplementedException();
        }

        public INotificationResults Show(string header, string message, NotificationButtons notificationButtons, INotificationType notificationType, string callerId)
        {
            throw new NotImplementedException();
        }

        public INotificationResults Show(string header, string message, NotificationButtons notificationButtons,
            INotificationType notificationType, NotificationOptions notificationOptions, string callerId)
        {
            throw new NotImplementedException();
        }

        public INotificationResults Show(string header, string message, NotificationButtons notificationButtons,
            INotificationType notificationType, NotificationOptions notificationOptions)
        {
            throw new NotImplementedException();
        }

        public INotificationResults ShowWithHelp(string header, string message, NotificationButtons notificationButtons, INotificationType notificationType, TopicIds topicId)
        {
            throw new NotImplementedException();
        }

        public void ShowException(ExceptionNotificationTypes exceptionNotificationType, string localizedMessage = null)
        {
            throw new NotImplementedException();
        }

        public void CloseWindow(string callerId)
        {
            throw new NotImplementedException();
        }
    }
}
