/*
 * Static helpers that show a NotificationWindow as a modal dialog, centered on screen and owned by
 * the application's main window, over a NotificationViewModel filled from the arguments, with the
 * icon taken from the notification type. Each call blocks in ShowDialog and then copies the
 * window's NotificationResult onto the view model. The first overload returns only that result;
 * the others return the view model itself as INotificationResults.
 */
using System.Windows;
using Daldarix.Common.Interfaces.UI;
using Daldarix.Presentation.BasicControls.Notifications;

namespace Daldarix.Presentation.BasicControls.Dialogs
{
    public static class TextMessageBox
    {
        public static NotificationResult Show(string message, NotificationButtons notificationButtons, INotificationType notificationType)
        {
            // notificationType is dereferenced for its Icon, so it must not be null.
            var viewModel = new NotificationViewModel
            {
                Message = message,
                NotificationButtons = notificationButtons,
                NotificationType = notificationType,
                NotificationIcon = notificationType.Icon
            };

            var view = new NotificationWindow { DataContext = viewModel, WindowStartupLocation = WindowStartupLocation.CenterScreen, Owner = Application.Current.MainWindow };

            // Blocks until the window closes; only after that is its result read.
            view.ShowDialog();

            viewModel.NotificationResult = view.NotificationResult;

            return viewModel.NotificationResult;
        }

        /// <summary>
        /// Like the first overload, but it can show the "don't ask again" option and returns the
        /// whole view model instead of just the button result.
        /// </summary>
        public static INotificationResults Show(string message, NotificationButtons notificationButtons, INotificationType notificationType, bool showDontAskAgain)
        {
            var viewModel = new NotificationViewModel
            {
                Message = message,
                NotificationButtons = notificationButtons,
                NotificationType = notificationType,
                NotificationIcon = notificationType.Icon,
                IsDontShowButtonVisible = showDontAskAgain
            };

            var view = new NotificationWindow { DataContext = viewModel, WindowStartupLocation = WindowStartupLocation.CenterScreen, Owner = Application.Current.MainWindow };

            view.ShowDialog();

            viewModel.NotificationResult = view.NotificationResult;

            return viewModel;
        }

        /// <summary>
        /// Forwards with the "don't ask again" option hidden.
        /// </summary>
        public static INotificationResults Show(string header, string message, NotificationButtons notificationButtons, INotificationType notificationType)
        {
            return Show(header, message, notificationButtons, notificationType, false);
        }

        public static INotificationResults Show(string header, string message, NotificationButtons notificationButtons, INotificationType notificationType, bool showDontAskAgain)
        {
            var viewModel = new NotificationViewModel
            {
                Message = message,
                Header = header,
                NotificationButtons = notificationButtons,
                NotificationType = notificationType,
                NotificationIcon = notificationType.Icon,
                IsDontShowButtonVisible = showDontAskAgain
            };

            var view = new NotificationWindow { DataContext = viewModel, WindowStartupLocation = WindowStartupLocation.CenterScreen, Owner = Application.Current.MainWindow };

            view.ShowDialog();

            viewModel.NotificationResult = view.NotificationResult;

            return viewModel;
        }
    }
}
