/*
 * Wizard page for manual caliper setup that hides Apply and shows Back, Cancel and Finish. On an
 * Apply click it runs the apply command, which signals success by setting Handled on the event
 * args. Only on success does it advance to the next page, or close the window when there is none.
 */
using Daldarix.Presentation.BasicControls.Wizard;
using System.Windows;

namespace Daldarix.UI.Physics.VehicleSetupWizard
{
    /// <summary>
    /// Interaction logic for ManualCalipersSetupPage.xaml
    /// </summary>
    public partial class ManualCalipersSetupPage : WizardPage
    {
        public ManualCalipersSetupPage()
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

            // If the command leaves Handled false, the user stays on this page, because that
            // outcome is treated as the apply not succeeding.
            if (NextPage != null && e.Handled)
            {
                this.ParentControl.CurrentPage = this.NextPage;
            } 
            else
            {
                // Without a next page the window closes only after a successful apply. The flag is
                // set in every case so the click stops here.
                if (e.Handled)
                {
                    GetWindow(this)?.Close();
                }
                e.Handled = true;
            }
        }
    }
}
