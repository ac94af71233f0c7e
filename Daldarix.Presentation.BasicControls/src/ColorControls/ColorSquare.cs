namespace Daldarix.Presentation.BasicControls.ColorControls
{
    using System.Windows;
    using System.Windows.Media;

    /// <summary>
    /// Maps the area to HSV for the current hue: X is saturation (0 at left, 1 at right) and Y is
    /// value (1 at top, 0 at bottom).
    /// </summary>
    public class ColorSquare : ColorMap
    {
        static ColorSquare()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ColorSquare), new FrameworkPropertyMetadata(typeof(ColorSquare)));
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            const double left = 0d;
            const double top = 0d;
            var rect = new RectangleGeometry(new Rect(left, top, this.RenderSize.Width, this.RenderSize.Height));

            // Paint gradient from MaxHueColor to black (bottom)
            var blackVertical = new GeometryDrawing(new LinearGradientBrush(MaxHueColor, Colors.Black, new Point(0.5, 0), new Point(0.5, 1)), null, rect);
            // Layer order matters. The hue-to-black field goes down first, then the masked
            // white-to-black layer over it, so the left edge is pure gray and the right edge shows
            // the hue.
            drawingContext.DrawDrawing(blackVertical);

            // Paint gradient from Colors.White to Colors.Black (bottom)
            var whiteVertical = new DrawingGroup();
            whiteVertical.Children.Add(new GeometryDrawing(new LinearGradientBrush(Colors.White, Colors.Black, new Point(0.5, 0), new Point(0.5, 1)), null, rect));

            // Create an OpacityMask based on a Colors.Black->Transparent gradient (left -> right)
            var leftHorizontalFadeOut = new LinearGradientBrush(Color.FromArgb(255, 0, 0, 0), Color.FromArgb(0, 0, 0, 0), new Point(0, 0.5), new Point(1, 0.5));
            whiteVertical.OpacityMask = leftHorizontalFadeOut;

            drawingContext.DrawDrawing(whiteVertical);

            // Prepare marker drawing placed by the marker transform
            DrawingGroup markerDrawingGroup = new DrawingGroup();
            markerDrawingGroup.Children.Add(this.Marker);
            markerDrawingGroup.Transform = MarkerTransform;

            // Drawn last so the marker sits above both gradient layers.
            drawingContext.DrawDrawing(markerDrawingGroup);
        }

        protected override void UpdateHsvAtPoint(Point p)
        {
            // Example: point (50, 25) in a 100×100 square gives saturation 0.5 and value 0.75.
            // Points outside the square give values below 0 or above 1, and nothing here clamps
            // them.
            var saturation = p.X / this.ActualWidth;
            var value = 1 - p.Y / this.ActualHeight;
            if (this.SaturationHsv != saturation)
                this.SaturationHsv = saturation;
            if (this.ValueHsv != value)
                this.ValueHsv = value;
        }

        /// <summary>
        /// Inverse of UpdateHsvAtPoint, so a marker placed from a click lands back on the clicked
        /// point.
        /// </summary>
        protected override void UpdateMarkerPosition()
        {
            // Translate to specified saturation & value
            Point p = new Point(SaturationHsv * this.RenderSize.Width, (1 - ValueHsv) * this.RenderSize.Height);

            // Offset by half of the marker size to center it at the specified locaiton
            MarkerTransform.X = p.X - (this.Marker.Bounds.Width / 2);
            MarkerTransform.Y = p.Y - (this.Marker.Bounds.Height / 2);
        }
    }
}
