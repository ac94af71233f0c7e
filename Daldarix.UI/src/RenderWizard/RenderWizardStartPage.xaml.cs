/*
 * Wizard page that, after XAML initialization, looks up its banner image by key in its own
 * resources. A missing key, or a resource that is not a BitmapImage, leaves BannerImage null.
 */
using Daldarix.Presentation.BasicControls.Wizard;
using System.Windows.Media.Imaging;

namespace Daldarix.UI.RenderWizard
{
    /// <summary> Interaction logic for RenderWizardStartPage.xaml </summary>

    public partial class RenderWizardStartPage : RenderWizardPageBase
    {
        #region Constructors

        public RenderWizardStartPage() : base()
        {
            InitializeComponent();
            this.BannerImage = this.Resources[RenderWizardBanner] as BitmapImage;
        }

        #endregion

        #region Data
        private const string RenderWizardBanner = "RenderWizardBanner160X460Px";
        #endregion
    }
}
