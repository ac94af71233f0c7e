/*
 * Wizard page for confirming calipers that shows Back, Cancel and Finish and hides Apply. When
 * Apply is clicked, it runs the page's apply command if that command allows it. It then moves the
 * parent wizard to the next page, or closes the hosting window when no next page is set.
 */
using Daldarix.Presentation.BasicControls.Wizard;
using System.Windows;

namespace Daldarix.UI.Physics.VehicleSetupWizard
{
    /// <summary>
    /// Interaction logic for AutoConfirmCalipersPage.xaml
    /// </summary>
    public partial class AutoConfirmCalipersPage : WizardPage
    {
        public AutoConfirmCalipersPage()
        {
            InitializeComponent();
        }

        public override void UpdateButtons()
        {
            SetButtonStates(WizardButton.Back, true);

            SetButtonStates(WizardButton.Apply, false);

            SetButtonStates(WizardButton.Cancel, true);

            SetButtonStates(WizardButton.Finish, true);
        }

        public override void ApplyButtonClicked(object sender, ref RoutedEventArgs e)
        {
            if (this.ApplyButtonCommand != null)
            {
                if (this.ApplyButtonCommand.CanExecute(e))
                {
                    this.ApplyButtonCommand.Execute(e);
                }
            }

            if (NextPage != null)
            {
                this.ParentControl.CurrentPage = this.NextPage;
            }
            else
            {
                // The event args arrive by ref, so this flag reaches the caller and marks the
                // click as consumed before the window closes.
                e.Handled = true;
                GetWindow(this)?.Close();
            }

        }
    }
}
