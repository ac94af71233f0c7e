using System.Windows;
using System.Windows.Controls;

namespace Daldarix.UI.NodeProperties
{
    /// <summary>
    /// Interaction logic for CutPlaneView.xaml
    /// </summary>
    public partial class CutPlaneView : UserControl
    {
        public CutPlaneView()
        {
            // Loads the XAML; named controls stay null until this runs.
            InitializeComponent();
        }
    }
}
