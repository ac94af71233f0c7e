/*
 * Code-behind for a keyframe context menu whose constructor only loads its XAML content through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace Daldarix.Common.Animation.AnimationUi.ContextMenus
{
    /// <summary>
    /// Interaction logic for KeyframeContextMenu.xaml
    /// </summary>
    public partial class KeyframeContextMenu : ContextMenu
    {
        public KeyframeContextMenu()
        {
            this.InitializeComponent();
        }
    }
}
