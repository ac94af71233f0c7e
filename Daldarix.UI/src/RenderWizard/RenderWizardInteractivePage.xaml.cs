/*
 * A render wizard page derived from RenderWizardPageBase. Its code-behind adds no logic beyond the
 * constructor, which only loads the page's XAML layout.
 */
using System.Windows.Controls;
using Daldarix.Common.AppFramework;
using Daldarix.Common.Project;

namespace Daldarix.UI.RenderWizard
{
    /// <summary>
    /// Interaction logic for RenderWizardInteractivePage.xaml
    /// </summary>                       
    public partial class RenderWizardInteractivePage : RenderWizardPageBase
    {
        #region Constructor
        
        public RenderWizardInteractivePage()
        {
            InitializeComponent();
        }
        
        #endregion Constructor
    }
}
