using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Daldarix.Presentation.BasicControls.ListView
{
    /// <summary>
    /// Draws the rubber-band rectangle of a drag selection over a list; a rectangle without area
    /// draws nothing.
    /// </summary>
    public class DragSelectionAdorner : Adorner
    {
        private static readonly Brush FillBrush = new SolidColorBrush(Color.FromArgb(0x40, 0x33, 0x99, 0xFF));
        private static readonly Pen BorderPen = new Pen(new SolidColorBrush(Color.FromRgb(0x33, 0x99, 0xFF)), 1);

        private Rect dragSelectionRect = Rect.Empty;

        public DragSelectionAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
            IsHitTestVisible = false;
        }

        /// <summary>
        /// The scroll viewer of the adorned list. The rectangle is given in scrolled content
        /// coordinates and drawn shifted back by the scroll offsets.
        /// </summary>
        public ScrollViewer ScrollViewer { get; set; }

        public void SetDragSelectionRect(Rect rect)
        {
            dragSelectionRect = rect;
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (dragSelectionRect.IsEmpty || dragSelectionRect.Width <= 0 || dragSelectionRect.Height <= 0)
            {
                return;
            }
            var rect = dragSelectionRect;
            if (ScrollViewer != null)
            {
                rect.Offset(-ScrollViewer.HorizontalOffset, -ScrollViewer.VerticalOffset);
            }
            drawingContext.DrawRectangle(FillBrush, BorderPen, rect);
        }
    }
}
