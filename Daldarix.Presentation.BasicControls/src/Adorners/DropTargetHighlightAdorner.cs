using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Presentation.BasicControls.TreeView;

namespace Daldarix.Presentation.BasicControls.Adorners
{
    /// <summary>
    /// Marks where a dragged item would land on the tree item under the mouse: a line above or
    /// below the item, or a frame around it when it would become a child.
    /// </summary>
    public class DropTargetHighlightAdorner : Adorner
    {
        private const double LINE_THICKNESS = 2;
        private readonly AdornerLayer layer;

        public DropTargetHighlightAdorner(ExtendedTreeViewItem targetItem)
            : base(targetItem)
        {
            IsHitTestVisible = false;
            VisualTargetItem = targetItem;
            layer = AdornerLayer.GetAdornerLayer(targetItem);
            layer?.Add(this);
        }

        /// <summary>
        /// The tree item the highlight is drawn on.
        /// </summary>
        public ExtendedTreeViewItem VisualTargetItem { get; set; }

        public void Detatch()
        {
            layer?.Remove(this);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var target = VisualTargetItem;
            if (target == null || !target.IsVisible)
                return;

            var origin = target.TranslatePoint(new Point(), AdornedElement);
            var header = target.HeaderControl;
            var height = header != null ? header.ActualHeight : target.ActualHeight;
            var bounds = new Rect(origin, new Size(target.ActualWidth, height));
            var pen = new Pen(Brushes.Orange, LINE_THICKNESS);
            switch (target.ReorderType)
            {
                case ReorderType.Before:
                    drawingContext.DrawLine(pen, bounds.TopLeft, bounds.TopRight);
                    break;
                case ReorderType.Below:
                    drawingContext.DrawLine(pen, bounds.BottomLeft, bounds.BottomRight);
                    break;
                case ReorderType.Above:
                    drawingContext.DrawRectangle(null, pen, bounds);
                    break;
            }
        }
    }
}
