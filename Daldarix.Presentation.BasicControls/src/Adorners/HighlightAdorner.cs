using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Daldarix.Presentation.BasicControls.Adorners
{
    /// <summary>
    /// Draws a frame around the adorned element. Its RenderTransform is a ScaleTransform about the
    /// element's centre, so the frame can be animated to flash.
    /// </summary>
    public class HighlightAdorner : Adorner
    {
        private const double FRAME_THICKNESS = 3;

        public HighlightAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
            IsHitTestVisible = false;
            var size = adornedElement.RenderSize;
            RenderTransform = new ScaleTransform(1, 1, size.Width / 2, size.Height / 2);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var frame = new Rect(AdornedElement.RenderSize);
            frame.Inflate(FRAME_THICKNESS / 2, FRAME_THICKNESS / 2);
            drawingContext.DrawRectangle(null, new Pen(Brushes.Orange, FRAME_THICKNESS), frame);
        }
    }
}
