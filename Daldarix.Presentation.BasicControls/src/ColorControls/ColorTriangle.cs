/*
 * Renders a triangular saturation/value picker for the current hue and converts between pointer
 * positions and colors. OnRender fills the triangle with a hue-to-white gradient, darkens it with
 * a faded black layer, then draws the marker through markerTransform. ColorAtPoint and
 * UpdateMarkerPosition are inverse mappings that keep the hue and scale by the actual size.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace Daldarix.Presentation.BasicControls.ColorControls
{
    public class ColorTriangle : ColorMap
    {
        static ColorTriangle()
        {
            // Points the default style lookup at this type, so a theme style keyed to
            // ColorTriangle applies instead of the base class's.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ColorTriangle), new FrameworkPropertyMetadata(typeof(ColorTriangle)));
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            StreamGeometry path = new StreamGeometry();

            using (StreamGeometryContext ctx = path.Open())
            {
                // The vertices are the left edge midpoint and the top-right and bottom-right
                // corners, so the right edge is the vertical side.
                ctx.BeginFigure(new Point(0, RenderSize.Height / 2.0), true, true);
                ctx.LineTo(new Point(RenderSize.Width, 0), true, true);
                ctx.LineTo(new Point(RenderSize.Width, RenderSize.Height), true, true);
            }


            Brush fillBrush = new LinearGradientBrush(ColorHue, System.Windows.Media.Colors.White, new Point(0.5, 0.25), new Point(1, 0));

            drawingContext.DrawGeometry(fillBrush, new Pen(BorderBrush, BorderThickness.Top), path);

            DrawingGroup mask = new DrawingGroup();
            Brush black = new SolidColorBrush(System.Windows.Media.Colors.Black);
            // The black layer is opaque at the bottom-right corner and fades to transparent at the
            // (0.5, 0.25) point, pulling colors toward zero value.
            Brush floodBrush = new LinearGradientBrush(Color.FromArgb(255, 0, 0, 0), Color.FromArgb(0, 0, 0, 0),
                                                          new Point(1, 1), new Point(0.5, 0.25));
            mask.Children.Add(new GeometryDrawing(black, null, path));
            mask.OpacityMask = floodBrush;

            drawingContext.DrawDrawing(mask);

            DrawingGroup markerLayer = new DrawingGroup();
            markerLayer.Children.Add(marker);
            markerLayer.Transform = markerTransform;

            drawingContext.DrawDrawing(markerLayer);
        }

       protected override ColorHsv ColorAtPoint(Point p)
        {
            // Normalizes the point to fractions of the control's actual size.
            Point center = new Point(p.X / ActualWidth, p.Y / ActualHeight);

            // For example, the left vertex (0, 0.5) gives v = 1 and s = 1, the full hue, and the
            // top-right corner (1, 0) gives v = 1 and s = 0, white.
            double v = 3/2.0 - (1/2.0)*center.X - center.Y;
            v = Math.Min(Math.Max(v, 0), 1);

            // Calculate the S - Saturation
            double s = (1-center.X)/v;
            s = Math.Min(Math.Max(s, 0), 1);

            return new ColorHsv(ColorHsv.H, s, v);
        }

        protected override void UpdateMarkerPosition()
        {
            // Uses x = 1 - V·S and y = 1 - V + V·S/2, which ColorAtPoint maps back to v = V and s
            // = S.
            Point location = new Point((1-ColorHsv.V * ColorHsv.S) * ActualWidth,
                                       (1-ColorHsv.V + 0.5 * ColorHsv.V * ColorHsv.S) * ActualHeight);

            // Subtracting half the marker's bounds centers the marker on the location instead of
            // placing its corner there.
            markerTransform.X = location.X - marker.Bounds.Width / 2.0;
            markerTransform.Y = location.Y - marker.Bounds.Height / 2.0;
        }
    }
}
