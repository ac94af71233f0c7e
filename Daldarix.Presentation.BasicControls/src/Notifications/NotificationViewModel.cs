/*
 * A bindable bag of everything a notification window may show, plus the button result written back
 * once the window closes. That covers header and texts, two link pairs, button captions, icon,
 * image, help topic and the don't-show-again choice. Every setter stores the value and calls
 * RaiseThisPropertyChanged without comparing it to the old one, so even an equal assignment
 * notifies. Notifications fills an instance and copies its values into a new window once, before
 * showing it; changes made while the window is open do not reach it. The same instance is then
 * returned to the caller as INotificationResults.
 */
using System.Reflection;
using System.Windows.Media;
using Daldarix.Common.Base.General;
using Daldarix.Common.Base.Help;
using Daldarix.Common.Interfaces.UI;
using Daldarix.Presentation.Interfaces.Notifications;

namespace Daldarix.Presentation.BasicControls.Notifications
{
    /// <summary>
    /// What a notification window shows, and after it closes the button pressed.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class NotificationViewModel : BindableObject, INotificationViewModel
    {
        private string header;
        private string message;
        /// <summary>
        /// Extra text under the message. ShowWithDetails puts its details here and sets
        /// showDetailsButton.
        /// </summary>
        private string message2;
        private string linkText;
        /// <summary>
        /// Link targets are kept as strings, paired with linkText and linkText2.
        /// </summary>
        private string link;
        private string linkText2;
        private string link2;
        private NotificationButtons notificationButtons;
        private NotificationIcon notificationIcon;
        /// <summary>
        /// CreateViewModel takes notificationIcon from this type's Icon. ShowViewModel uses the
        /// type's Title as the window title when header is null.
        /// </summary>
        private INotificationType notificationType;
        /// <summary>
        /// The first flag decides whether the choice is offered. The second holds the choice itself
        /// and is preset from NotificationOptions.DontAskAgainValue.
        /// </summary>
        private bool isDontShowButtonVisible;
        private bool dontShowAgain;
        private bool showDetailsButton;
        /// <summary>
        /// Image and credit come only from NotificationOptions and stay null without options.
        /// </summary>
        private ImageSource notificationImage;
        private string notificationImageCredit;
        /// <summary>
        /// Of the captions, Notifications sets only yesText and noText, from NotificationOptions.
        /// The rest stay null unless a caller assigns them.
        /// </summary>
        private string yesText;
        private string noText;
        private string cancelText;
        private string helpText;
        /// <summary>
        /// Set by ShowWithHelp and handed to the window as its TopicID.
        /// </summary>
        private TopicIds helpID;
        private string okText;
        private string noToAllText;
        private string yesToAllText;
        /// <summary>
        /// Starts at None. ShowViewModel overwrites it with the window's result after ShowDialog
        /// returns, so a view model that was never shown keeps None.
        /// </summary>
        private NotificationResult notificationResult = NotificationResult.None;

        /// <summary>
        /// The header, when not null, becomes the window title in place of the notification type's
        /// title.
        /// </summary>
        public string Header { get => header; set { header = value; RaiseThisPropertyChanged(); } }

        public string Message { get => message; set { message = value; RaiseThisPropertyChanged(); } }

        public string Message2 { get => message2; set { message2 = value; RaiseThisPropertyChanged(); } }

        public string LinkText { get => linkText; set { linkText = value; RaiseThisPropertyChanged(); } }

        public string Link { get => link; set { link = value; RaiseThisPropertyChanged(); } }

        public string LinkText2 { get => linkText2; set { linkText2 = value; RaiseThisPropertyChanged(); } }

        public string Link2 { get => link2; set { link2 = value; RaiseThisPropertyChanged(); } }

        public NotificationButtons NotificationButtons { get => notificationButtons; set { notificationButtons = value; RaiseThisPropertyChanged(); } }

        public NotificationIcon NotificationIcon { get => notificationIcon; set { notificationIcon = value; RaiseThisPropertyChanged(); } }

        public INotificationType NotificationType { get => notificationType; set { notificationType = value; RaiseThisPropertyChanged(); } }

        public bool IsDontShowButtonVisible { get => isDontShowButtonVisible; set { isDontShowButtonVisible = value; RaiseThisPropertyChanged(); } }

        public bool DontShowAgain { get => dontShowAgain; set { dontShowAgain = value; RaiseThisPropertyChanged(); } }

        public bool ShowDetailsButton { get => showDetailsButton; set { showDetailsButton = value; RaiseThisPropertyChanged(); } }

        public ImageSource NotificationImage { get => notificationImage; set { notificationImage = value; RaiseThisPropertyChanged(); } }

        public string NotificationImageCredit { get => notificationImageCredit; set { notificationImageCredit = value; RaiseThisPropertyChanged(); } }

        public string YesText { get => yesText; set { yesText = value; RaiseThisPropertyChanged(); } }

        public string NoText { get => noText; set { noText = value; RaiseThisPropertyChanged(); } }

        public string CancelText { get => cancelText; set { cancelText = value; RaiseThisPropertyChanged(); } }

        public string HelpText { get => helpText; set { helpText = value; RaiseThisPropertyChanged(); } }

        public TopicIds HelpID { get => helpID; set { helpID = value; RaiseThisPropertyChanged(); } }

        public string OkText { get => okText; set { okText = value; RaiseThisPropertyChanged(); } }

        public string NoToAllText { get => noToAllText; set { noToAllText = value; RaiseThisPropertyChanged(); } }

        public string YesToAllText { get => yesToAllText; set { yesToAllText = value; RaiseThisPropertyChanged(); } }

        /// <summary>
        /// None until a button closes the window.
        /// </summary>
        public NotificationResult NotificationResult { get => notificationResult; set { notificationResult = value; RaiseThisPropertyChanged(); } }
    }
}
