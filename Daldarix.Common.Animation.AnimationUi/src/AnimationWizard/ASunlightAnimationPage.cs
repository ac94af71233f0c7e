/*
 * Base for sunlight-animation wizard pages that keep Next and Cancel enabled, never enable Finish,
 * and on Next make the current page the target's previous page before switching to it.
 */
using Daldarix.Presentation.BasicControls.Wizard;
using System.Windows;

namespace Daldarix.Common.Animation.AnimationUi.AnimationWizard
{
    public abstract class ASunlightAnimationPage : WizardPage
    {
        public override void UpdateButtons()
        {
            SetButtonStates(WizardButton.Next, true, true);
            SetButtonStates(WizardButton.Cancel, true, true);
            SetButtonStates(WizardButton.Previous, PreviousPage != null, true);
            SetButtonStates(WizardButton.Finish, false, true);
        }

        public override void NextButtonClicked(object sender, ref RoutedEventArgs e)
        {
            var curPage = ParentControl.CurrentPage;

            if (NextPage != null)
            {
                // Set before switching so the next page's UpdateButtons sees a non-null
                // PreviousPage and enables Previous.
                NextPage.PreviousPage = curPage;
                ParentControl.CurrentPage = NextPage;
            }

            e.Handled = true;
        }
    }
}
