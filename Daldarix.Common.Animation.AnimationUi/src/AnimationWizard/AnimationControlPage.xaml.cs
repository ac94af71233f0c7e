/*
 * Code-behind for the wizard page that relabels Next with the localized finish text. It sets each
 * wizard button's state, with Back depending on whether a previous page exists. Clicking Apply
 * runs the page's ApplyButtonCommand only when it can execute.
 */
using System.Windows;
using Daldarix.LocalizationResources.CommonResources;
using System.Windows.Controls;
using Daldarix.Presentation.BasicControls.Wizard;

namespace Daldarix.Common.Animation.AnimationUi.AnimationWizard
{
    /// <summary>
    /// Interaction logic for AnimationControlPage.xaml
    /// </summary>
    public partial class AnimationControlPage
    {
        public AnimationControlPage()
        {
            InitializeComponent();
        }

        public override void UpdateButtons()
        {
            SetButtonStates(WizardButton.CancelButton, false, true);
            SetButtonStates(WizardButton.ApplyButton, true, true);
            SetButtonStates(WizardButton.BackButton, PreviousPage != null, true);
            SetButtonStates(WizardButton.NextButton, true, true);
            // With no ParentControl, GetButton is not called and the Next label keeps its text.
            Button nextButton = ParentControl?.GetButton(WizardButton.NextButton);
            if (nextButton != null)
            {
                nextButton.Content = CommonResource.C_Finish;
            }
        }

        /// <summary>
        /// Occurring when the apply button has been clicked
        /// </summary>
        /// <param name="sender">The object that fired the event</param>
        /// <param name="e">The event data</param>
        public override void ApplyButtonClicked(object sender, ref RoutedEventArgs e)
        {
            // The null check runs first so CanExecute is never called on a missing command. The
            // routed event args serve as the command parameter.
            if (ApplyButtonCommand != null &&
                ApplyButtonCommand.CanExecute(e))
            {
                ApplyButtonCommand.Execute(e);
            }
        }
    }
}
