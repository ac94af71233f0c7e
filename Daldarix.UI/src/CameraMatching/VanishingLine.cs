/*
 * Draws one guide line of the camera-matching overlay as WPF geometry gathered in the single
 * DrawingGroup Drawing. Setting StartPoint, EndPoint or ShowDashedLines calls Update. Update moves
 * the end-point circles, recomputes or hides the dashed extensions and rebuilds the label.
 * Highlight only restyles the existing drawings. HitTest tells the caller which part lies under
 * the mouse, the points before the line. The geometries are created once and changed in place, so
 * the overlay can keep the same Drawing object for the line's whole life.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace Daldarix.Ui.CameraMatching
{
    /// <summary>
    /// One guide line of the camera matching overlay: a solid line between two draggable end
    /// points, dashed extensions beyond them and a text label at the start point.
    /// </summary>
    public class VanishingLine
    {
        /// <summary>
        /// The parts a mouse position can hit, as returned by HitTest and accepted by Highlight.
        /// </summary>
        public enum HitResult
        {
            None,
            StartPoint,
            EndPoint,
            Line
        }

        /// <summary>
        /// A coordinate far outside any control; geometry placed there is not seen.
        /// </summary>
        public const double OffScreen = -100000;

        public const double LineThickness = 2;

        public const double DashedLineThickness = 1;

        public const double PointRadius = 5;

        /// <summary>
        /// How far from the line or a point the mouse still hits it.
        /// </summary>
        public const double HitTolerance = 6;

        /// <summary>
        /// Length of each dashed extension, long enough to run past the edges of any view.
        /// </summary>
        private const double ExtensionLength = 100000;

        /// <summary>
        /// Dash and gap of 4 each, in multiples of the pen thickness; one static instance is shared
        /// by all lines.
        /// </summary>
        public static DashStyle DashedLineDashStyle { get; } = new DashStyle(new double[] { 4, 4 }, 0);

        private readonly Brush brush;
        private readonly string label;
        private readonly LineGeometry line = new LineGeometry();
        private readonly LineGeometry startExtension = new LineGeometry();
        private readonly LineGeometry endExtension = new LineGeometry();
        /// <summary>
        /// Both circles start off-screen so nothing shows before the points are first set.
        /// </summary>
        private readonly EllipseGeometry startPoint = new EllipseGeometry(new Point(OffScreen, OffScreen), PointRadius, PointRadius);
        private readonly EllipseGeometry endPoint = new EllipseGeometry(new Point(OffScreen, OffScreen), PointRadius, PointRadius);
        private readonly GeometryDrawing lineDrawing;
        private readonly GeometryDrawing startPointDrawing;
        private readonly GeometryDrawing endPointDrawing;
        private readonly GeometryDrawing extensionsDrawing;
        private readonly GeometryDrawing labelDrawing;
        /// <summary>
        /// Dashed extensions are shown by default.
        /// </summary>
        private bool showDashedLines = true;
        private HitResult highlight = HitResult.None;

        public VanishingLine(string label, Brush brush)
        {
            this.label = label;
            this.brush = brush;

            var dashedPen = new Pen(brush, DashedLineThickness) { DashStyle = DashedLineDashStyle };
            var extensions = new GeometryGroup();
            extensions.Children.Add(startExtension);
            extensions.Children.Add(endExtension);

            // Highlight later replaces this pen with a thicker or normal one.
            lineDrawing = new GeometryDrawing(null, new Pen(brush, LineThickness), line);
            extensionsDrawing = new GeometryDrawing(null, dashedPen, extensions);
            startPointDrawing = new GeometryDrawing(Brushes.Transparent, new Pen(brush, LineThickness), startPoint);
            endPointDrawing = new GeometryDrawing(Brushes.Transparent, new Pen(brush, LineThickness), endPoint);
            // The label is filled with the line's brush and has no outline; it stays empty until
            // Update builds the text geometry.
            labelDrawing = new GeometryDrawing(brush, null, Geometry.Empty);

            // Child order is drawing order: the extensions lie lowest, the circles lie over the
            // line's ends and the label lies on top.
            Drawing = new DrawingGroup();
            Drawing.Children.Add(extensionsDrawing);
            Drawing.Children.Add(lineDrawing);
            Drawing.Children.Add(startPointDrawing);
            Drawing.Children.Add(endPointDrawing);
            Drawing.Children.Add(labelDrawing);
        }

        /// <summary>
        /// What the overlay draws for this line.
        /// </summary>
        public DrawingGroup Drawing { get; }

        public Point StartPoint
        {
            get => line.StartPoint;
            set
            {
                // The line geometry holds the points; Update then recomputes everything that
                // derives from them.
                line.StartPoint = value;
                Update();
            }
        }

        public Point EndPoint
        {
            get => line.EndPoint;
            set
            {
                line.EndPoint = value;
                Update();
            }
        }

        public bool ShowDashedLines
        {
            get => showDashedLines;
            set
            {
                showDashedLines = value;
                Update();
            }
        }

        /// <summary>
        /// The part drawn highlighted: a point is filled, the line is drawn thicker.
        /// </summary>
        public HitResult Highlight
        {
            get => highlight;
            set
            {
                highlight = value;
                // A highlighted point is filled with the line's brush; otherwise its circle stays
                // an outline.
                startPointDrawing.Brush = value == HitResult.StartPoint ? brush : Brushes.Transparent;
                endPointDrawing.Brush = value == HitResult.EndPoint ? brush : Brushes.Transparent;
                // The pen is 4 units wide when the line is highlighted and 2 otherwise; a new pen
                // is built on every set.
                lineDrawing.Pen = new Pen(brush, value == HitResult.Line ? 2 * LineThickness : LineThickness);
            }
        }

        /// <summary>
        /// The end points take precedence over the line between them.
        /// </summary>
        public HitResult HitTest(Point p)
        {
            // Hit within 5 + 6 = 11 units of the centre. Since the start is checked first, it wins
            // when both points overlap.
            if ((p - StartPoint).Length <= PointRadius + HitTolerance)
                return HitResult.StartPoint;
            if ((p - EndPoint).Length <= PointRadius + HitTolerance)
                return HitResult.EndPoint;
            // Reached only when neither end point was hit, so the segment near the ends counts as
            // a point hit.
            if (DistanceToSegment(p, StartPoint, EndPoint) <= HitTolerance)
                return HitResult.Line;
            return HitResult.None;
        }

        /// <summary>
        /// Projects p onto the segment and measures to the closest point. Example: a (0,0), b
        /// (10,0), p (15,3) gives t = 150/100 = 1.5, clamped to 1, so the closest point is (10,0)
        /// and the distance is √34 ≈ 5.83.
        /// </summary>
        private static double DistanceToSegment(Point p, Point a, Point b)
        {
            var ab = b - a;
            var lengthSquared = ab.LengthSquared;
            // Coincident ends make the segment a single point, and this avoids dividing by zero.
            if (lengthSquared == 0)
                return (p - a).Length;
            // Clamping t to [0,1] measures points beyond either end to that end instead of to the
            // infinite line.
            var t = Math.Max(0, Math.Min(1, Vector.Multiply(p - a, ab) / lengthSquared));
            return (p - (a + t * ab)).Length;
        }

        private void Update()
        {
            // Both circles follow on every update, whichever point changed.
            startPoint.Center = StartPoint;
            endPoint.Center = EndPoint;

            var direction = EndPoint - StartPoint;
            // Coincident points give no direction to extend along, so they are handled like hidden
            // extensions.
            if (showDashedLines && direction.Length > 0)
            {
                direction.Normalize();
                startExtension.StartPoint = StartPoint;
                // Example: start (0,0) and end (3,4) give direction (0.6,0.8), so the extensions
                // end at (-60000,-80000) and (60003,80004).
                startExtension.EndPoint = StartPoint - direction * ExtensionLength;
                endExtension.StartPoint = EndPoint;
                endExtension.EndPoint = EndPoint + direction * ExtensionLength;
            }
            else
            {
                // Hidden by collapsing each extension to one off-screen point rather than removing
                // it from the group.
                startExtension.StartPoint = startExtension.EndPoint = new Point(OffScreen, OffScreen);
                endExtension.StartPoint = endExtension.EndPoint = new Point(OffScreen, OffScreen);
            }

            var text = new FormattedText(label, CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
                new Typeface("Segoe UI"), 12, brush, 1.0);
            // Places the text above and right of the start circle. For start (100,100) and text
            // height 16, the origin is (107,79).
            labelDrawing.Geometry = text.BuildGeometry(new Point(StartPoint.X + PointRadius + 2, StartPoint.Y - PointRadius - text.Height));
        }
    }
}
