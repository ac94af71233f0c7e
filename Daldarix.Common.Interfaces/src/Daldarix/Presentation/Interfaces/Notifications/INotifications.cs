/*
 * Contracts for two modal windows: one runs a long job and reports a LongJobResult, the other
 * shows a notification whose view model holds texts, links, button labels and the chosen result.
 * Controllers take a message, the job or buttons, and an icon or type, then return the outcome.
 */
using System.Windows.Threading;
using Daldarix.Common.Interfaces.UI;
using System.Windows;
using System.Windows.Media;
using System.ComponentModel;

namespace Daldarix.Presentation.Interfaces.Notifications
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public enum LongJobResult
    {
        Succeeded, 
        Failed, 
        Aborted 
    }

    public interface ILongJobWindow
    {
        event System.EventHandler CancelPressed;
        event System.EventHandler OKPressed;

        bool EnableCancel { get; set; }
        bool EnableOK { get; set; }

        string Message { get; set; } 

        NotificationIcon NotificationIcon { get; set; }

        /// <summary>
        /// WPF objects belong to the thread that created them, so code running the job on another
        /// thread must use this Dispatcher to change Message or the enable flags.
        /// </summary>
        Dispatcher Dispatcher { get; }
    }

    public interface ILongJobWindowController<RESULT>
    {
        LongJobResult ShowAndRunLongJobSynchronously(string message, LongJob<RESULT> longJob, NotificationIcon notificationIcon);
        LongJobResult ShowAndRunLongJob(string message, LongJob<RESULT> longJob, NotificationIcon notificationIcon);
    }

    [System.Reflection.Obfuscation(Exclude = true)]
    public interface INotificationViewModel : INotificationResults, INotifyPropertyChanged
    {
        string Header { get; set; }
        string Message { get; set; }
        string Message2 {get; set;}
        string LinkText { get; set; }
        string Link { get; set; }
        string LinkText2 { get; set; }
        string Link2 { get; set; }
        NotificationButtons NotificationButtons { get; set; }
        NotificationIcon NotificationIcon { get; set; }
        INotificationType NotificationType { get; set; }

        bool IsDontShowButtonVisible { get; set; }
        bool DontShowAgain{ get; set; }
        bool ShowDetailsButton { get; set; }
        ImageSource NotificationImage { get; set; }
        string NotificationImageCredit { get; set; }

        string YesText { get; set; }
        string NoText { get; set; }
        string CancelText { get; set; }
        string HelpText { get; set; }
        Common.Base.Help.TopicIds HelpID { get; set; }
        string OkText { get; set; }
        string NoToAllText { get; set; }
        string YesToAllText { get; set; }

        /// <summary>
        /// INotificationResults declares DontShowAgain and NotificationResult as read-only.
        /// Redeclaring them here with setters lets the view model fill them in, while callers
        /// holding it as INotificationResults can only read them.
        /// </summary>
        NotificationResult NotificationResult { get; set; }
    }

    [System.Reflection.Obfuscation(Exclude = true)]
    public interface INotificationWindowController
    {
        NotificationResult ShowDialog(string message, NotificationButtons buttons, INotificationType type);
        IPersistentNotificationHandle GetPersistentHandle(string message);
    }
}
