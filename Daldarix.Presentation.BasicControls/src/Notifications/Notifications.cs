/*
 * Every Show overload builds a NotificationViewModel with CreateViewModel, adding its own extras,
 * then passes it to ShowViewModel. ShowViewModel copies the values into a new NotificationWindow,
 * shows it, and writes the pressed button back into the view model before returning it. Overloads
 * taking a callerId also register the window in a dictionary, which CloseWindow looks up. All
 * window work goes through OnUiThread, so a caller on another thread blocks until the dialog
 * closes.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using Daldarix.Common.Base.Help;
using Daldarix.Common.Interfaces.UI;
using Daldarix.LocalizationResources.GlobalExceptionResources;

namespace Daldarix.Presentation.BasicControls.Notifications
{
    /// <summary>
    /// Shows notifications in a modal NotificationWindow on the application's thread, owned by the
    /// main window while it is shown. A notification shown with a caller id can be closed from
    /// code with CloseWindow.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class Notifications : INotifications
    {
        /// <summary>
        /// Caller id to open window. It is read and written only inside OnUiThread actions, so
        /// always on one thread. Reusing an id overwrites the entry, so CloseWindow reaches only
        /// the latest window shown with that id.
        /// </summary>
        private readonly Dictionary<string, NotificationWindow> windowsByCallerId = new Dictionary<string, NotificationWindow>();

        public NotificationResult Show(string message, NotificationButtons buttons, INotificationType type)
        {
            // Unlike the other overloads, this one returns only the pressed button, not the whole
            // view model.
            return Show(null, message, buttons, type, null, null).NotificationResult;
        }

        public INotificationResults Show(string message, NotificationButtons notificationButtons, INotificationType notificationType, NotificationOptions notificationOptions)
        {
            return Show(null, message, notificationButtons, notificationType, notificationOptions, null);
        }

        public INotificationResults Show(string header, string message, NotificationButtons notificationButtons, INotificationType notificationType)
        {
            return Show(header, message, notificationButtons, notificationType, null, null);
        }

        public INotificationResults Show(string header, string message, NotificationButtons notificationButtons, INotificationType notificationType, NotificationOptions notificationOptions)
        {
            return Show(header, message, notificationButtons, notificationType, notificationOptions, null);
        }

        /// <summary>
        /// CreateViewModel has no link parameters, so both link pairs are set on the view model
        /// afterwards.
        /// </summary>
        public INotificationResults Show(string message, string linkText, string link, string linkText2, string link2, NotificationButtons notificationButtons, INotificationType notificationType, NotificationOptions notificationOptions)
        {
            var viewModel = CreateViewModel(null, message, notificationButtons, notificationType, notificationOptions);
            viewModel.LinkText = linkText;
            viewModel.Link = link;
            viewModel.LinkText2 = linkText2;
            viewModel.Link2 = link2;
            return ShowViewModel(viewModel, null);
        }

        /// <summary>
        /// There is no header, so the window title comes from the notification type. The details
        /// travel as Message2 with the details button switched on.
        /// </summary>
        public INotificationResults ShowWithDetails(string message, string details, NotificationButtons notificationButtons, INotificationType notificationType)
        {
            var viewModel = CreateViewModel(null, message, notificationButtons, notificationType, null);
            viewModel.Message2 = details;
            viewModel.ShowDetailsButton = true;
            return ShowViewModel(viewModel, null);
        }

        public INotificationResults Show(string message, NotificationButtons notificationButtons, INotificationType notificationType, string callerId)
        {
            return Show(null, message, notificationButtons, notificationType, null, callerId);
        }

        public INotificationResults Show(string message, NotificationButtons notificationButtons, INotificationType notificationType, NotificationOptions notificationOptions, string callerId)
        {
            return Show(null, message, notificationButtons, notificationType, notificationOptions, callerId);
        }

        public INotificationResults Show(string header, string message, NotificationButtons notificationButtons, INotificationType notificationType, string callerId)
        {
            return Show(header, message, notificationButtons, notificationType, null, callerId);
        }

        public INotificationResults Show(string header, string message, NotificationButtons notificationButtons, INotificationType notificationType, NotificationOptions notificationOptions, string callerId)
        {
            return ShowViewModel(CreateViewModel(header, message, notificationButtons, notificationType, notificationOptions), callerId);
        }

        /// <summary>
        /// The topic reaches the window as its TopicID.
        /// </summary>
        public INotificationResults ShowWithHelp(string header, string message, NotificationButtons notificationButtons, INotificationType notificationType, TopicIds topicId)
        {
            var viewModel = CreateViewModel(header, message, notificationButtons, notificationType, null);
            viewModel.HelpID = topicId;
            return ShowViewModel(viewModel, null);
        }

        /// <summary>
        /// Shows the given message, else the general text of the kind of failure; None shows
        /// nothing.
        /// </summary>
        public void ShowException(ExceptionNotificationTypes exceptionNotificationType, string localizedMessage = null)
        {
            string message;
            // Example: Saving with no localizedMessage shows GlobalException_Saving, and any value
            // not listed falls to GlobalException_General. None returns before localizedMessage is
            // looked at.
            switch (exceptionNotificationType)
            {
                case ExceptionNotificationTypes.None:
                    return;
                case ExceptionNotificationTypes.Import:
                    message = GlobalExceptionResource.GlobalException_Import;
                    break;
                case ExceptionNotificationTypes.Export:
                    message = GlobalExceptionResource.GlobalException_Export;
                    break;
                case ExceptionNotificationTypes.Licensing:
                    message = GlobalExceptionResource.GlobalException_Licensing;
                    break;
                case ExceptionNotificationTypes.Saving:
                    message = GlobalExceptionResource.GlobalException_Saving;
                    break;
                case ExceptionNotificationTypes.Download:
                    message = GlobalExceptionResource.GlobalException_Download;
                    break;
                case ExceptionNotificationTypes.Rendering:
                    message = GlobalExceptionResource.GlobalException_Rendering;
                    break;
                default:
                    message = GlobalExceptionResource.GlobalException_General;
                    break;
            }
            // Only null falls back to the general text, so an empty localizedMessage is shown as
            // it is. There is always one OK button and the GenericError type.
            Show(localizedMessage ?? message, NotificationButtons.OK, NotificationTypes.GenericError);
        }

        /// <summary>
        /// Closes the notification shown with this caller id, if it is still open.
        /// </summary>
        public void CloseWindow(string callerId)
        {
            // A null id, or one whose window has already closed and been removed by its Closed
            // handler, does nothing.
            OnUiThread(() =>
            {
                NotificationWindow window;
                if (callerId != null && windowsByCallerId.TryGetValue(callerId, out window))
                {
                    window.Close();
                }
            });
        }

        private static NotificationViewModel CreateViewModel(string header, string message, NotificationButtons buttons, INotificationType type, NotificationOptions options)
        {
            // type must not be null: its Icon is read here, and its Title is read later when there
            // is no header.
            var viewModel = new NotificationViewModel
            {
                Header = header,
                Message = message,
                NotificationButtons = buttons,
                NotificationType = type,
                NotificationIcon = type.Icon
            };
            // Without options, the don't-show-again choice stays hidden and false, and captions
            // and image stay null.
            if (options != null)
            {
                viewModel.IsDontShowButtonVisible = options.ShowDontAskAgain;
                viewModel.DontShowAgain = options.DontAskAgainValue;
                viewModel.YesText = options.YesText;
                viewModel.NoText = options.NoText;
                viewModel.NotificationImage = options.NotificationImage;
                viewModel.NotificationImageCredit = options.NotificationImageCredit;
            }
            return viewModel;
        }

        private NotificationViewModel ShowViewModel(NotificationViewModel viewModel, string callerId)
        {
            // OnUiThread runs the action synchronously in both of its branches, so
            // NotificationResult is already set when viewModel is returned below.
            OnUiThread(() =>
            {
                // The window binds to its own properties; a header, when given, is its title.
                var window = new NotificationWindow
                {
                    Title = viewModel.Header ?? viewModel.NotificationType.Title,
                    Message = viewModel.Message,
                    Message2 = viewModel.Message2,
                    HyperlinkText = viewModel.LinkText,
                    HyperlinkLink = viewModel.Link,
                    NotificationButtons = viewModel.NotificationButtons,
                    NotificationIcon = viewModel.NotificationIcon,
                    TopicID = viewModel.HelpID
                };
                // Application.Current can be null, and then the window is centred on screen. If no
                // main window was set, WPF makes the first window created the main window, which
                // can be this one, and a window cannot own itself. An owner that is not visible is
                // also skipped.
                var mainWindow = Application.Current?.MainWindow;
                if (mainWindow != null && mainWindow != window && mainWindow.IsVisible)
                {
                    window.Owner = mainWindow;
                }
                else
                {
                    window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
                // The Closed handler removes the entry however the window closes, whether by a
                // button or by CloseWindow.
                if (callerId != null)
                {
                    windowsByCallerId[callerId] = window;
                    window.Closed += (sender, args) => windowsByCallerId.Remove(callerId);
                }
                // ShowDialog blocks until the window closes. The result is read from the window
                // after that.
                window.ShowDialog();
                viewModel.NotificationResult = window.NotificationResult;
            });
            return viewModel;
        }

        /// <summary>
        /// CheckAccess is false only on a thread other than the dispatcher's. Then Invoke runs the
        /// action on the dispatcher's thread and waits for it. With no Application, or when already
        /// on its thread, the action runs directly on the caller's thread.
        /// </summary>
        private static void OnUiThread(Action action)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                dispatcher.Invoke(action);
            }
            else
            {
                action();
            }
        }
    }
}
