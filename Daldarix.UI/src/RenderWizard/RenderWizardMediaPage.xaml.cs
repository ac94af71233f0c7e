/*
 * A render wizard page derived from RenderWizardPageBase. Its constructor only loads the XAML
 * layout, with no further code here.
 */
using System.Windows.Controls;
using Daldarix.Common.AppFramework;
using Daldarix.Common.Project;

namespace Daldarix.UI.RenderWizard
{
    /// <summary>
    /// Interaction logic for RenderWizardMediaPage.xaml
    /// </summary>                       
    public partial class RenderWizardMediaPage : RenderWizardPageBase
    {
        public RenderWizardMediaPage()
        {
            InitializeComponent();
        }
    }
}
