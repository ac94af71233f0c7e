/*
 * Code-behind for a UserControl whose content comes entirely from XAML.
 */
using System.Windows.Controls;

namespace Daldarix.UI.UvEditing
{
    public partial class UvEditingShellControl : UserControl
    {
        public UvEditingShellControl()
        {
            InitializeComponent();
        }
    }
}
