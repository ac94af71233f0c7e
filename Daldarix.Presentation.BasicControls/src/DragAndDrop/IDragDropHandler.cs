using System.Windows;

namespace Daldarix.Presentation.BasicControls.DragAndDrop
{
    /// <summary>
    /// One kind of drop a view accepts. DragDropManagerBase asks the Can... methods on drag enter
    /// and keeps the first handler that accepts for the rest of the drag.
    /// </summary>
    public interface IDragDropHandler
    {
        bool CanHandleDataObject(IDataObject dataObject);

        bool CanHandleFile(string file);

        bool CanHandleFiles(string[] files);

        DragDropEffects BeginDrag(IDataObject dataObject);

        DragDropEffects UpdateDrag(Point point);

        void ExecuteDrop(DragEventArgs e, Point point);

        void EndDrag();
    }
}
