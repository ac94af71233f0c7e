/*
 * Code-behind for a context menu whose constructor only loads its XAML-defined content through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace Daldarix.Common.Animation.AnimationUi.ContextMenus
{
    /// <summary>
    /// Interaction logic for AnimationContextMenu.xaml
    /// </summary>
    public partial class AnimationContextMenu : ContextMenu
    {
        public AnimationContextMenu()
        {
            this.InitializeComponent();
        }
    }
}
