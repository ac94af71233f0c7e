/*
 * Code-behind for a WPF user control that only loads its XAML-defined layout.
 */
using System.Windows.Controls;

namespace Daldarix.UI.NodeProperties
{
    /// <summary>
    /// Interaction logic for BackgroundPlateNodeView.xaml
    /// </summary>
    public partial class BackgroundPlateNodeView : UserControl
    {
        public BackgroundPlateNodeView()
        {
            InitializeComponent();
        }
    }
}
