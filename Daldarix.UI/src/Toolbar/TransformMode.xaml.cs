using System.Windows.Controls;

namespace Daldarix.UI.Toolbar
{
    /// <summary>
    /// Interaction logic for TransformMode.xaml
    /// </summary>
    public partial class TransformMode : UserControl
    {
        /// <summary>
        /// Its TransformModeCanvas starts hidden and is shown by ToolbarView on hover.
        /// </summary>
        public TransformMode()
        {
            InitializeComponent();
        }
    }
}
