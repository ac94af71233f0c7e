using System.Windows.Controls;

namespace Daldarix.UI.Toolbar
{
    /// <summary>
    /// Interaction logic for RenderingMethodMode.xaml
    /// </summary>
    public partial class RenderingMethodMode : UserControl
    {
        public RenderingMethodMode()
        {
            InitializeComponent();
        }
    }
}
