/*
 * Code-behind for a render settings user control whose layout and behaviour come entirely from its
 * XAML, with no logic here.
 */
using Daldarix.Presentation.BasicControls.Multi;
using System.Windows;
using System.Windows.Controls;

namespace Daldarix.UI.Rendering
{
    /// <summary>
    /// Interaction logic for RenderSettingsControl.xaml
    /// </summary>
    public partial class RenderSettingsControl : UserControl
    {
        public RenderSettingsControl()
        {
            InitializeComponent();
        }
    }
}
