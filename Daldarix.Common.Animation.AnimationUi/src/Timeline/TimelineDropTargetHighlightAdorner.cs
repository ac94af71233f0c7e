using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Daldarix.Common.DataModel.Manage;

namespace Daldarix.Common.Animation.AnimationUi.Timeline
{
    /// <summary>
    /// Marks where a dragged animation would land on the timeline row under the mouse: a line above
    /// or below the row, or a frame around it when it would be grouped with it.
    /// </summary>
    public class TimelineDropTargetHighlightAdorner : Adorner
    {
        private const double LINE_THICKNESS = 2;
        private readonly AdornerLayer layer;
        private ReorderType reorderType;

        public TimelineDropTargetHighlightAdorner(ListBoxItem targetItem)
            : base(targetItem)
        {
            IsHitTestVisible = false;
            VisualTargetItem = targetItem;
            layer = AdornerLayer.GetAdornerLayer(targetItem);
            layer?.Add(this);
        }

        /// <summary>
        /// The row the highlight is drawn on.
        /// </summary>
        public ListBoxItem VisualTargetItem { get; set; }

        public ReorderType ReorderType
        {
            get { return reorderType; }
            set
            {
                reorderType = value;
                InvalidateVisual();
            }
        }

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
            var bounds = new Rect(origin, new Size(target.ActualWidth, target.ActualHeight));
            var pen = new Pen(Brushes.Orange, LINE_THICKNESS);
            switch (ReorderType)
            {
                case ReorderType.Before:
                    drawingContext.DrawLine(pen, bounds.TopLeft, bounds.TopRight);
                    break;
                case ReorderType.After:
                    drawingContext.DrawLine(pen, bounds.BottomLeft, bounds.BottomRight);
                    break;
                case ReorderType.Inside:
                    drawingContext.DrawRectangle(null, pen, bounds);
                    break;
            }
        }
    }
}
