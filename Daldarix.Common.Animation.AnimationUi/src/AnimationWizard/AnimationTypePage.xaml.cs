/*
 * Wizard page where the user picks a sunlight or a rotation animation. The Next target is worked
 * out from the checked radio button rather than stored, and the Next button follows whether either
 * radio button is enabled. The constructor loads a banner image from the page resources and
 * subscribes to enabled-state changes, which Dispose removes again.
 */
using Daldarix.Presentation.BasicControls.Wizard;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Daldarix.Common.Animation.AnimationUi.AnimationWizard
{
    public partial class AnimationTypePage
    {
        private const string BannerImageResourceKey = "AnimationWizardBanner318X908Px";        

        public AnimationTypePage()
        {
            InitializeComponent();

            // The as-cast leaves BannerImage null if the resource is missing or is not a
            // BitmapImage.
            BannerImage = Resources[BannerImageResourceKey] as BitmapImage;

            SunlightRadioButton.IsEnabledChanged += RadioButtons_IsEnabledChanged;
            RotationRadioButton.IsEnabledChanged += RadioButtons_IsEnabledChanged;
        }

        public void Dispose()
        {
            SunlightRadioButton.IsEnabledChanged -= RadioButtons_IsEnabledChanged;
            RotationRadioButton.IsEnabledChanged -= RadioButtons_IsEnabledChanged;
        }

        public WizardPage NextSunlightAnimationPage { get; set; }

        public WizardPage NextRotationAnimationPage { get; set; }

        public override void UpdateButtons()
        {
            SetButtonStates(WizardButton.Next, IsNextAllowed(), true);
            SetButtonStates(WizardButton.Cancel, true, true);
            SetButtonStates(WizardButton.Previous, PreviousPage != null, true);
            SetButtonStates(WizardButton.Finish, false, true);
        }

        public override WizardPage NextPage
        {
            get
            {
                return GetNextPage();
            }
            // Assignments are ignored; the getter always derives the page from the radio buttons.
            set
            {

            }
        }

        private void RadioButtons_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateButtons();
        }

        private bool IsNextAllowed()
        {
            // The null-conditional checks treat a radio button that does not exist yet as
            // disabled; Next stays allowed while at least one button is enabled.
            return (SunlightRadioButton?.IsEnabled ?? false) ||
                (RotationRadioButton?.IsEnabled ?? false);
        }

        private WizardPage GetNextPage()
        {
            if (SunlightRadioButton?.IsChecked == true)
            {
                return NextSunlightAnimationPage;
            }
            if (RotationRadioButton?.IsChecked == true)
            {
                return NextRotationAnimationPage;
            }
            // With neither button checked, the sunlight page is the fallback.
            return NextSunlightAnimationPage;
        }
    }
}
