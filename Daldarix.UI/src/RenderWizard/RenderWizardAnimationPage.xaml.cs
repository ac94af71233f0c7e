/*
 * A render wizard page derived from RenderWizardPageBase. Its constructor only loads the XAML
 * layout, adding nothing to what the base class supplies.
 */
using System.Windows.Controls;
using Daldarix.Common.AppFramework;
using Daldarix.Common.Project;

namespace Daldarix.UI.RenderWizard
{
    /// <summary>
    /// Interaction logic for RenderWizardAnimationPage.xaml
    /// </summary>                       
    public partial class RenderWizardAnimationPage : RenderWizardPageBase
    {
        public RenderWizardAnimationPage()
        {
            InitializeComponent();
        }
    }
}
