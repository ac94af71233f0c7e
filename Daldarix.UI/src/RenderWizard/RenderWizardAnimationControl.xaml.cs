/*
 * The code-behind only loads the control's XAML layout through InitializeComponent and adds no
 * logic of its own.
 */
using System.Windows.Controls;

namespace Daldarix.UI.RenderWizard
{
    /// <summary>
    /// Interaction logic for RenderWizardAnimationControl.xaml
    /// </summary>
    public partial class RenderWizardAnimationControl : UserControl
    {
        public RenderWizardAnimationControl()
        {
            InitializeComponent();
        }
    }
}
