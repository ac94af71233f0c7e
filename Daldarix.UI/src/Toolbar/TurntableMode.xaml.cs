using System.Windows.Controls;

namespace Daldarix.UI.Toolbar
{
    /// <summary>
    /// Interaction logic for TurntableMode.xaml
    /// </summary>
    public partial class TurntableMode : UserControl
    {
        /// <summary>
        /// Its TurntableModeCanvas starts hidden and is shown by ToolbarView on hover.
        /// </summary>
        public TurntableMode()
        {
            InitializeComponent();
        }
    }
}
