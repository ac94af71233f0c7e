/*
 * Code-behind for the page where the wizard branches. Its NextPage getter returns
 * NextIsFixedTimePage when the fixed-time radio button is checked, and NextIsFixedDatePage
 * otherwise. UpdateButtons therefore enables Next according to whichever branch is currently
 * chosen.
 */
using System.Windows;
using System.Windows.Controls;
using Daldarix.Presentation.BasicControls.Wizard;

namespace Daldarix.Common.Animation.AnimationUi.AnimationWizard
{
    /// <summary>
    ///     Interaction logic for SunlightAnimationTypePage.xaml
    /// </summary>
    public partial class SunlightAnimationTypePage
    {
        public SunlightAnimationTypePage()
        {
            InitializeComponent();
        }

        public override void UpdateButtons()
        {
            SetButtonStates(WizardButton.CancelButton, true, true);
            SetButtonStates(WizardButton.ApplyButton, true, true);
            SetButtonStates(WizardButton.BackButton, PreviousPage != null, true);
            SetButtonStates(WizardButton.NextButton, NextPage != null, true);
        }

        public WizardPage NextIsFixedTimePage { get; set; }

        public WizardPage NextIsFixedDatePage { get; set; }

        public override WizardPage NextPage
        {
            get
            {
                if (NextIsFixedTime())
                {
                    return NextIsFixedTimePage;
                }
                return NextIsFixedDatePage;
            }
            // Assignments are ignored, so the next page can only be changed through the two branch
            // properties.
            set
            {
            }
        }

        private bool NextIsFixedTime()
        {
            // A null IsChecked counts as unchecked, which selects the fixed-date branch.
            return IsFixedTimeRadioButton.IsChecked.GetValueOrDefault();
        }
    }
}
