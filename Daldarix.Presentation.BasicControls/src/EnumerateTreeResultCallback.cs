using System.Windows.Media;

namespace Daldarix.Presentation.BasicControls
{
    /// <summary>
    /// Receives each visual of VisualTreeHelper2.EnumerateTree; Stop ends the walk.
    /// </summary>
    public delegate HitTestResultBehavior EnumerateTreeResultCallback(Visual visual, object misc);
}
