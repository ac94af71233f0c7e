/*
 * Code-behind for the view presets user control; it only loads its XAML markup.
 */
using System.Windows.Controls;

namespace Daldarix.Presentation.BasicControls.ViewPresets
{
    public partial class ViewPresetsControl : UserControl
    {
        public ViewPresetsControl()
        {
            InitializeComponent();
        }
    }
}
