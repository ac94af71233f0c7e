using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Daldarix.Presentation.BasicControls.Notifications
{
    /// <summary>
    /// Interaction logic for SurveyNotification.xaml
    /// </summary>
    public partial class SurveyNotification : WindowBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SurveyNotification"/> class.
        /// </summary>
        public SurveyNotification()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The survey window whose answer the controller records.
        /// </summary>
        public SurveyNotification(SurveyNotificationController controller) : this()
        {
            Closed += (sender, e) => controller.Answered(DialogResult);
        }

        private void NoThanksButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void RemindMeButton_Click(object sender, RoutedEventArgs e)
        {
            // A null result lets the caller of ShowDialog tell "remind me later" apart from
            // decline (false) and accept (true), so all three buttons need a different value.
            DialogResult = null;
            Close();
        }

        private void SurveyButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
    }
}
