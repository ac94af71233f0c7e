/*
 * A window that shows a long job's message and icon through dependency properties set by its
 * controller, typically through ILongJobWindow. InitializeComponent loads the XAML part, and the
 * private click handlers forward button presses as plain events with empty arguments. The window
 * holds no job state and never closes itself.
 */
using System;
using System.Windows;
using Daldarix.Common.Interfaces.UI;
using Daldarix.Presentation.Interfaces.Notifications;

namespace Daldarix.Presentation.BasicControls.Notifications
{
    /// <summary>
    /// Shows the message of a long job while it runs; OK and Cancel only raise their events, the
    /// controller decides what they do.
    /// </summary>
    public partial class LongJobWindow : WindowBase, ILongJobWindow
    {
        public static readonly DependencyProperty MessageProperty =
            DependencyProperty.Register("Message", typeof(string), typeof(LongJobWindow), new PropertyMetadata(""));

        /// <summary>
        /// Both button flags default to false. Whoever shows the window sets the ones that should
        /// be true.
        /// </summary>
        public static readonly DependencyProperty EnableOKProperty =
            DependencyProperty.Register("EnableOK", typeof(bool), typeof(LongJobWindow), new PropertyMetadata(false));

        public static readonly DependencyProperty EnableCancelProperty =
            DependencyProperty.Register("EnableCancel", typeof(bool), typeof(LongJobWindow), new PropertyMetadata(false));

        /// <summary>
        /// Information is the icon when the controller sets none.
        /// </summary>
        public static readonly DependencyProperty NotificationIconProperty =
            DependencyProperty.Register("NotificationIcon", typeof(NotificationIcon), typeof(LongJobWindow), new PropertyMetadata(NotificationIcon.Information));

        public LongJobWindow()
        {
            InitializeComponent();
        }

        public event EventHandler CancelPressed;

        public event EventHandler OKPressed;

        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        public bool EnableOK
        {
            get { return (bool)GetValue(EnableOKProperty); }
            set { SetValue(EnableOKProperty, value); }
        }

        public bool EnableCancel
        {
            get { return (bool)GetValue(EnableCancelProperty); }
            set { SetValue(EnableCancelProperty, value); }
        }

        public NotificationIcon NotificationIcon
        {
            get { return (NotificationIcon)GetValue(NotificationIconProperty); }
            set { SetValue(NotificationIconProperty, value); }
        }

        /// <summary>
        /// With no subscriber, the null-conditional call makes a click do nothing. The window stays
        /// open either way, because neither handler closes it.
        /// </summary>
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            OKPressed?.Invoke(this, EventArgs.Empty);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            CancelPressed?.Invoke(this, EventArgs.Empty);
        }
    }
}
