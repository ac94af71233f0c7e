/*
 * Turns notification requests into console text for runs with no one to answer a dialog. The
 * three-argument Show writes one prefixed line and reports OK. ShowException picks a localized
 * message for each listed exception kind except None and sends it through that same Show, so every
 * exception notice comes out as one console line in the same format. The class has no fields, so
 * calls share no state and can come in any order.
 */
using System;


namespace Daldarix.Common.Interfaces.System
{
    /// <summary>
    /// Notifier for runs without a UI. Output goes to standard output as "NOTE: " lines.
    /// </summary>
    public class LoggingOnlyNotifications : UI.INotifications
    {
        /// <summary>
        /// Buttons and type are ignored. The result is always OK, so a question is answered OK
        /// without anyone seeing it.
        /// </summary>
        public UI.NotificationResult Show(string message, UI.NotificationButtons notificationButtons, UI.INotificationType notificationType)
        {
            // Console.Out is written directly, so the line goes wherever standard output is
            // redirected. A null message prints only the prefix, because C# string concatenation
            // treats null as empty.
            Console.Out.WriteLine("NOTE: " + message);
            // This overload returns the plain NotificationResult, while the other overloads are
            // declared to return INotificationResults. A caller that branches on the answer always
            // takes its OK path here, so a confirm-style prompt goes ahead.
            return UI.NotificationResult.OK;
        }

        public UI.INotificationResults Show(string message, UI.NotificationButtons notificationButtons, UI.INotificationType notificationType, UI.NotificationOptions notificationOptions)
        {
            throw new NotImplementedException();
        }

        public UI.INotificationResults Show(string header, string message, UI.NotificationButtons notificationButtons, UI.INotificationType notificationType)
        {
            throw new NotImplementedException();
        }

        public UI.INotificationResults ShowWithHelp(string header, string message, UI.NotificationButtons notificationButtons, UI.INotificationType notificationType, Common.Base.Help.TopicIds topicId)
        {
            throw new NotImplementedException();
        }

        public UI.INotificationResults Show(string message, string linkText, string link, string linkText2, string link2, UI.NotificationButtons notificationButtons, UI.INotificationType notificationType, UI.NotificationOptions notificationOptions)
        {
            throw new NotImplementedException();
        }

        public UI.INotificationResults ShowWithDetails(string message, string details, UI.NotificationButtons notificationButtons, UI.INotificationType notificationType)
        {
            throw new NotImplementedException();
        }

        public UI.INotificationResults Show(string message, UI.NotificationButtons notificationButtons, UI.INotificationType notificationType, string callerId)
        {
            throw new NotImplementedException();
        }

        public UI.INotificationResults Show(string message, UI.NotificationButtons notificationButtons, UI.INotificationType notificationType, UI.NotificationOptions notificationOptions, string callerId)
        {
            throw new NotImplementedException();
        }

        public UI.INotificationResults Show(string header, string message, UI.NotificationButtons notificationButtons, UI.INotificationType notificationType, string callerId)
        {
            throw new NotImplementedException();
        }

        public UI.INotificationResults Show(string header, string message, UI.NotificationButtons notificationButtons, UI.INotificationType notificationType, UI.NotificationOptions notificationOptions, string callerId)
        {
            throw new NotImplementedException();
        }

        public UI.INotificationResults Show(string header, string message, UI.NotificationButtons notificationButtons, UI.INotificationType notificationType, UI.NotificationOptions notificationOptions)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// localizedMessage is not used; the text comes from the resource for each kind. None, and
        /// any value not listed, prints nothing.
        /// </summary>
        public void ShowException(UI.ExceptionNotificationTypes exceptionNotificationType, string localizedMessage = null)
        {
            // Each printing case reads one GlobalExceptionResource property and passes it to the
            // three-argument Show. For example, Import prints "NOTE: " followed by the
            // GlobalException_Import text, and nothing else is added.
            switch (exceptionNotificationType)
            {
                case UI.ExceptionNotificationTypes.None:
                    break;
                case UI.ExceptionNotificationTypes.GeneralError:
                    // The type passed is ignored by Show above, so only the resource text reaches
                    // the console.
                    Show(LocalizationResources.GlobalExceptionResources.GlobalExceptionResource.GlobalException_General, UI.NotificationButtons.OK, UI.NotificationTypes.GenericError);
                    break;
                // Import and every case below follow the GeneralError pattern and differ only in
                // which resource property is read. The OK button and the GenericError type have no
                // effect on what is printed.
                case UI.ExceptionNotificationTypes.Import:
                    Show(LocalizationResources.GlobalExceptionResources.GlobalExceptionResource.GlobalException_Import, UI.NotificationButtons.OK, UI.NotificationTypes.GenericError);
                    break;
                case UI.ExceptionNotificationTypes.Export:
                    Show(LocalizationResources.GlobalExceptionResources.GlobalExceptionResource.GlobalException_Export, UI.NotificationButtons.OK, UI.NotificationTypes.GenericError);
                    break;
                case UI.ExceptionNotificationTypes.Licensing:
                    Show(LocalizationResources.GlobalExceptionResources.GlobalExceptionResource.GlobalException_Licensing, UI.NotificationButtons.OK, UI.NotificationTypes.GenericError);
                    break;
                case UI.ExceptionNotificationTypes.Saving:
                    Show(LocalizationResources.GlobalExceptionResources.GlobalExceptionResource.GlobalException_Saving, UI.NotificationButtons.OK, UI.NotificationTypes.GenericError);
                    break;
                case UI.ExceptionNotificationTypes.Download:
                    Show(LocalizationResources.GlobalExceptionResources.GlobalExceptionResource.GlobalException_Download, UI.NotificationButtons.OK, UI.NotificationTypes.GenericError);
                    break;
                case UI.ExceptionNotificationTypes.Rendering:
                    // Rendering is the last listed case. A new ExceptionNotificationTypes member
                    // needs its own case here to be printed, because an unlisted value leaves the
                    // switch without writing anything.
                    Show(LocalizationResources.GlobalExceptionResources.GlobalExceptionResource.GlobalException_Rendering   , UI.NotificationButtons.OK, UI.NotificationTypes.GenericError);
                    break;
            }
        }

        public void CloseWindow(string callerId)
        {
            throw new NotImplementedException();
        }
    }
}
