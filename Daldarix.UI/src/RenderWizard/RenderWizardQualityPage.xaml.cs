/*
 * Wizard page that keeps the base class button handling unchanged and adds only XAML
 * initialization.
 */
using Daldarix.Presentation.BasicControls.Wizard;
using System.Windows;
using System.Windows.Controls;

namespace Daldarix.UI.RenderWizard
{
    /// <summary> Interaction logic for RenderWizardQualityPage.xaml </summary>

    public partial class RenderWizardQualityPage : RenderWizardPageBase
    {
        #region Constructors

        public RenderWizardQualityPage()
        {
            InitializeComponent();
        }

        #endregion
    }
}
