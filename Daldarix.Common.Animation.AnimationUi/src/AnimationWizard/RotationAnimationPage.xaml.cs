/*
 * Code-behind for the rotation animation wizard page. It sets button states, with Back and Next
 * depending on whether neighbouring pages exist, and then links the next page back here.
 */
using System.Windows;
using Daldarix.Presentation.BasicControls.Wizard;

namespace Daldarix.Common.Animation.AnimationUi.AnimationWizard
{
    /// <summary>
    /// Interaction logic for RotationAnimationPage.xaml
    /// </summary>
    public partial class RotationAnimationPage
    {
        public RotationAnimationPage()
        {
            InitializeComponent();
        }

        public override void UpdateButtons()
        {
            SetButtonStates(WizardButton.CancelButton, true, true);
            SetButtonStates(WizardButton.ApplyButton, true, true);
            SetButtonStates(WizardButton.BackButton, PreviousPage != null, true);
            SetButtonStates(WizardButton.NextButton, NextPage != null, true);
            // This assumes a next page is set, and it makes that page's Back lead here.
            NextPage.PreviousPage = this;
        }
    }
}
