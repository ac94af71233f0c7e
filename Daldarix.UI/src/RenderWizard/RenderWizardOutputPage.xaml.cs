/*
 * Wizard page whose Next action closes the hosting window with a true dialog result. Apply runs
 * ApplyButtonCommand, then moves to NextPage if one is set, or otherwise closes the window the
 * same way. Validation errors on the job name box switch Apply and Next off together.
 * UpdateButtons relabels Next with NextButtonText.
 */
using System.Windows;
using Daldarix.Presentation.BasicControls.Wizard;
using System.Windows.Controls;

namespace Daldarix.UI.RenderWizard
{
    /// <summary> Interaction logic for RenderWizardOutputPage.xaml </summary>

    public partial class RenderWizardOutputPage : RenderWizardPageBase
    {
        #region Constructors


        public RenderWizardOutputPage()
        {
            InitializeComponent();
            // Registering on the text box sends errors raised by its bindings to
            // HandleValidationError, both when they are added and when they are cleared.
            System.Windows.Controls.Validation.AddErrorHandler(this.JobNameTextBox, HandleValidationError);
        }

        #endregion


        #region Methods
        
        public override void NextButtonClicked(object sender, ref RoutedEventArgs e)
        {
            base.NextButtonClicked(sender, ref e);
            var parent = Window.GetWindow(this);
            if (parent != null)
            {
                parent.DialogResult = true;
                parent.Close();
            }
        }

        private void HandleValidationError(object sender, ValidationErrorEventArgs e)
        {
            // The attached HasError flag is read instead of the event's added or removed action.
            // This keeps the buttons disabled when one error clears while another remains. Each
            // assignment below also triggers a button refresh through the base setters.
            bool hasError = System.Windows.Controls.Validation.GetHasError(this.JobNameTextBox);
            ApplyButtonEnabled = NextButtonEnabled = !hasError;
        }

        public override void ApplyButtonClicked(object sender, ref RoutedEventArgs e)
        {
            if (ApplyButtonCommand != null && ApplyButtonCommand.CanExecute(e))
            {
                ApplyButtonCommand.Execute(e);
            }
            if (NextPage != null)
            {
                ParentControl.CurrentPage = NextPage;
                return;
            }
            else
            {
                var parent = Window.GetWindow(this);
                if (parent != null)
                {
                    parent.DialogResult = true;
                    parent.Close();
                }
            }

            // Only the closing path reaches this line, because the NextPage branch returns first.
            e.Handled = true;
        }

        public override void UpdateButtons()
        {
            base.UpdateButtons();
            // This runs after the base call so that NextButtonText replaces the empty caption the
            // base gives Next.
            SetButtonStates(WizardButton.Next, true, NextButtonEnabled, NextButtonText);
        }

        public string NextButtonText { get; set; }

        #endregion
    }
}
