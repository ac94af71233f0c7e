/*
 * Drag-drop manager that registers the given project handler in its base class's handler list on
 * construction.
 */
using Daldarix.Presentation.BasicControls.DragAndDrop;

namespace Daldarix.Queue.ApplicationLayer
{
    public class QueueDragDropManager : DragDropManagerBase
    {
        public QueueDragDropManager(ProjectDragDropHandler handler)
        {
            DragDropHandlers.Add(handler);
        }
    }
}
