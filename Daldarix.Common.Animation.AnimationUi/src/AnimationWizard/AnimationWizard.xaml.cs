/*
 * Builds the animation setup wizard by creating its six pages and linking them for navigation.
 * After the base setup, Initialize chains the pages. The start page branches to a sunlight or a
 * rotation page. The sunlight page branches again to a fixed-date or a fixed-time page. Every path
 * ends at the animation control page. Configure then receives all the pages together with the
 * start page.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Daldarix.Common.Animation.AnimationUi.AnimationWizard
{
    /// <summary>
    /// Interaction logic for AnimationWizard.xaml
    /// </summary>
    public partial class AnimationWizard : Daldarix.Presentation.BasicControls.Wizard.WizardWindow
    {
        public AnimationWizard()
        {
            InitializeComponent();
        }

        public override void Initialize()
        {
            base.Initialize();
            HashSet<Presentation.BasicControls.Wizard.WizardPage> pages =
                new HashSet<Presentation.BasicControls.Wizard.WizardPage>();

            // Only the start page is given the window's DataContext explicitly here.
            var start = new AnimationTypePage()
            {
                DataContext = this.DataContext
            };
            pages.Add(start);

            var pageAnimationSunlight = new SunlightAnimationTypePage();
            pages.Add(pageAnimationSunlight);

            var pageAnimationSunlightFixedDate = new SunlightAnimationFixedDatePage();
            pages.Add(pageAnimationSunlightFixedDate);

            var pageAnimationSunlightFixedTime = new SunlightAnimationFixedTimePage();
            pages.Add(pageAnimationSunlightFixedTime);

            var pageAnimationRotation = new RotationAnimationPage();
            pages.Add(pageAnimationRotation);

            var pageAnimationControl = new AnimationControlPage();
            pages.Add(pageAnimationControl);


            // Instead of a single NextPage, the start page keeps one forward link for each
            // animation type it can branch to.
            start.NextSunlightAnimationPage = pageAnimationSunlight;
            start.NextRotationAnimationPage = pageAnimationRotation;

            // The sunlight page likewise holds two forward links, one for the fixed-date choice
            // and one for the fixed-time choice.
            pageAnimationSunlight.NextIsFixedDatePage = pageAnimationSunlightFixedDate;
            pageAnimationSunlight.NextIsFixedTimePage = pageAnimationSunlightFixedTime;
            pageAnimationSunlight.PreviousPage = start;

            pageAnimationSunlightFixedDate.NextPage = pageAnimationControl;
            pageAnimationSunlightFixedDate.PreviousPage = pageAnimationSunlight;

            pageAnimationSunlightFixedTime.NextPage = pageAnimationControl;
            pageAnimationSunlightFixedTime.PreviousPage = pageAnimationSunlight;

            pageAnimationRotation.PreviousPage = start;
            pageAnimationRotation.NextPage = pageAnimationControl;

            pageAnimationControl.PreviousPage = pageAnimationRotation;

            // default(Size) passes a width and height of zero.
            Configure(WizardCanvas, pages, start, default(Size));
        }
    }
}
