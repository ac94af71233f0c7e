using System.Windows.Controls;

namespace Daldarix.UI.NodeSelectionWindow
{
    /// <summary>
    /// The nodes to select from in the node selection window.
    /// </summary>
    public class NodeSelectionView : UserControl
    {
    }
}
