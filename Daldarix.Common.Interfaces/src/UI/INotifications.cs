using Daldarix.Common.Base.Help;

namespace Daldarix.Common.Interfaces.UI
{
    /// <summary>
    /// The result of a notification request
    /// </summary>
    [global::System.Reflection.Obfuscation(Exclude = true)]
    public enum NotificationResult
    {
        /// <summary>
        /// Each value names the button the user pressed. NoToAll and YesToAll come only from button
        /// sets that contain those buttons.
        /// </summary>
        Cancel,
        No,
        NoToAll,
        OK,
        Yes,
        YesToAll,
        /// <summary>
        /// No button was pressed, e.g. the window was closed from its title bar.
        /// </summary>
        None,
        /// <summary>
        /// The buttons of the step-by-step sets (Next, Previous, Close, Finish).
        /// </summary>
        Next,
        Previous,
        Close,
        Finish
    }

    /// <summary>
    /// Set of buttons available for a notification
    /// </summary>
    [global::System.Reflection.Obfuscation(Exclude = true)]
    public enum NotificationButtons
    {
        /// <summary>
        /// None offers no buttons, so the result of such a notification does not come from a button
        /// press.
        /// </summary>
        None,
        OK,
        OKCancel,
        OKCancelHelp,
        YesNo,
        YesNoHelp,
        YesNoCancel,
        YesNoNoToAll,
        YesNoNoToAllCancel,
        YesYesToAllNoNoToAllCancel,
        YesCancel,
        /// <summary>
        /// Step-by-step sets, as the notification button converter names them.
        /// </summary>
        NextCancel,
        PreviousCancel,
        NextPreviousCancel,
        NextCloseCancel,
        Finish,
        /// <summary>
        /// Other names of the sets above, as the notification window names them.
        /// </summary>
        Ok = OK,
        OkCancel = OKCancel,
        Yes2AllNo2AllCancel = YesYesToAllNoNoToAllCancel,
        YesAllNoAllCancel = YesYesToAllNoNoToAllCancel
    }

    /// <summary>
    /// The icon to show in a notification.
    /// </summary>
    [global::System.Reflection.Obfuscation(Exclude = true)]
    public enum NotificationIcon
    {
        Question,
        Error,
        Warning,
        Information,
        Queue,
        /// <summary>
        /// Icons as the notification icon converters name them; Info is Information.
        /// </summary>
        Hint,
        None,
        Info = Information
    }

    /// <summary>
    /// Results of a notification.
    /// </summary>
    [global::System.Reflection.Obfuscation(Exclude = true)]
    public interface INotificationResults
    {
        /// <summary>
        /// This is the button pressed together with the state of the "don't show again" choice.
        /// Only the first Show overload returns a bare NotificationResult; every other overload
        /// returns this pair.
        /// </summary>
        NotificationResult NotificationResult { get; }
        bool DontShowAgain { get; }
    }

    /// <summary>
    /// This pairs the title and the icon of a notification. Every Show overload needs one.
    /// </summary>
    public interface INotificationType
    {
        string Title { get; }
        NotificationIcon Icon { get; }
    }

    /// <summary>
    /// This interface defines how to show a notification.
    /// </summary>
    [global::System.Reflection.Obfuscation(Exclude = true)]
    public interface INotifications
    {
        /// <summary>
        /// Shows a notification with the given message, buttons and type.
        /// </summary>
        /// <param name="message">The text to show in the notification.</param>
        /// <param name="buttons">The buttons to show in the notification.</param>
        /// <param name="type">The type of notification to show, e.g. Error or Warning.</param>
        NotificationResult Show(string message, NotificationButtons buttons, INotificationType type);

        /// <summary>
        /// NotificationOptions is passed straight through to the presenter. Overloads without it
        /// leave the options to the implementation.
        /// </summary>
        INotificationResults Show(string message, NotificationButtons notificationButtons, INotificationType notificationType, NotificationOptions notificationOptions);

        INotificationResults Show(string header, string message, NotificationButtons notificationButtons, INotificationType notificationType);

        INotificationResults Show(string header, string message, NotificationButtons notificationButtons, INotificationType notificationType, NotificationOptions notificationOptions);

        /// <summary>
        /// Each link text belongs with the link that follows it: linkText goes with link, and
        /// linkText2 goes with link2.
        /// </summary>
        INotificationResults Show(string message, string linkText, string link, string linkText2, string link2, NotificationButtons notificationButtons, INotificationType notificationType, NotificationOptions notificationOptions);

        INotificationResults ShowWithDetails(string message, string details, NotificationButtons notificationButtons, INotificationType notificationType);

        /// <summary>
        /// The callerId identifies this notification, so CloseWindow can later close it with the
        /// same id. Without an id, the caller has no handle to close it from code.
        /// </summary>
        INotificationResults Show(string message, NotificationButtons notificationButtons, INotificationType notificationType, string callerId);

        INotificationResults Show(string message, NotificationButtons notificationButtons, INotificationType notificationType, NotificationOptions notificationOptions, string callerId);

        INotificationResults Show(string header, string message, NotificationButtons notificationButtons, INotificationType notificationType, string callerId);

        INotificationResults Show(string header, string message, NotificationButtons notificationButtons, INotificationType notificationType, NotificationOptions notificationOptions, string callerId);

        /// <summary>
        /// The topic id is what INotificationViewModel exposes as HelpID for the help button.
        /// </summary>
        INotificationResults ShowWithHelp(string header, string message, NotificationButtons notificationButtons, INotificationType notificationType, TopicIds topicId);

        /// <summary>
        /// localizedMessage is optional and defaults to null.
        /// </summary>
        void ShowException(ExceptionNotificationTypes exceptionNotificationType, string localizedMessage = null);

        /// <summary>
        /// This closes the notification that was shown with the same callerId.
        /// </summary>
        void CloseWindow(string callerId);
    }

    /// <summary>
    /// This is returned by INotificationWindowController.GetPersistentHandle. Because it is
    /// IDisposable, a using block also ends the notification when an exception leaves the block.
    /// </summary>
    public interface IPersistentNotificationHandle : global::System.IDisposable
    {
        void Close();
    }

}
