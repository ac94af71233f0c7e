/*
 * After ASunlightAnimationPage sets the buttons, this page points the next page's PreviousPage
 * back here so Back returns to it.
 */
using System.Windows;

namespace Daldarix.Common.Animation.AnimationUi.AnimationWizard
{
    /// <summary>
    ///     Interaction logic for SunlightAnimationFixedTimePage.xaml
    /// </summary>
    public partial class SunlightAnimationFixedTimePage : ASunlightAnimationPage
    {
        public SunlightAnimationFixedTimePage()
        {
            InitializeComponent();
        }

        public override void UpdateButtons()
        {
            base.UpdateButtons();
            NextPage.PreviousPage = this;
        }
    }
}
