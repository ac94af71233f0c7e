/*
 * Draws two adjustable line segments per perspective axis, intersects each pair to get that axis's
 * vanishing point, and lets the user drag one end or a whole segment with the mouse. Segment ends
 * live in four dependency-property arrays as fractions of the control's size. Update scales them
 * to pixels, moves the geometries Initialize built, draws a horizon through the X and Z points and
 * publishes DPI-scaled results in VanishingPoints. Update runs on render, on watched property
 * changes and on each drag step, and it needs Initialize to have built the per-axis arrays first.
 * Changing the vanishing-point count rebuilds them.
 */
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.Types;
using Daldarix.Presentation.BasicControls;
using Daldarix.Presentation.BasicControls.Helpers;
using Daldarix.Ui.CameraMatching;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Brushes = System.Windows.Media.Brushes;
using Color = System.Windows.Media.Color;
using Colors = System.Windows.Media.Colors;
using DrawingContext = System.Windows.Media.DrawingContext;
using LineGeometry = System.Windows.Media.LineGeometry;
using Point = System.Windows.Point;
using TextAlignment = System.Windows.TextAlignment;

namespace Daldarix.UI.CameraMatching
{
    public class VanishingLinesControl : UserControl, IDisposable
    {
        /// <summary>
        /// The display flags and the four point arrays share OnPropertyChanged, so replacing any of
        /// them re-runs Update at once.
        /// </summary>
        public static readonly DependencyProperty ShowHorizonProperty
            = DependencyProperty.Register(nameof(ShowHorizon), typeof(bool), typeof(VanishingLinesControl),
                new PropertyMetadata(true, OnPropertyChanged));

        public static readonly DependencyProperty ShowDashedLineExtensionsProperty
            = DependencyProperty.Register(nameof(ShowDashedLineExtensions), typeof(bool), typeof(VanishingLinesControl),
                new PropertyMetadata(true, OnPropertyChanged));

        public static readonly DependencyProperty ShowVanishingPointsProperty
            = DependencyProperty.Register(nameof(ShowVanishingPoints), typeof(bool), typeof(VanishingLinesControl),
                new PropertyMetadata(true, OnPropertyChanged));

        /// <summary>
        /// Only the values Three and otherwise matter: NumberOfDimensions is 3 for Three and 2 for
        /// anything else. A change rebuilds the per-axis arrays and scene rather than just updating
        /// them.
        /// </summary>
        public static readonly DependencyProperty NumVanishingPointsProperty
            = DependencyProperty.Register(nameof(NumVanishingPoints), typeof(NumberOfVanishingPoints), typeof(VanishingLinesControl),
                new PropertyMetadata(NumberOfVanishingPoints.Three, OnPerspectiveTypeChanged));

        /// <summary>
        /// Each control gets its own array from its constructor, because DragLine writes into it
        /// in place.
        /// </summary>
        public static readonly DependencyProperty StartPointsFirstLineProperty
            = DependencyProperty.Register(nameof(StartPointsFirstLine), typeof(Point[]), typeof(VanishingLinesControl),
                new PropertyMetadata(new[] { OffScreen, OffScreen, OffScreen }, OnPropertyChanged));

        public static readonly DependencyProperty EndPointsFirstLineProperty
            = DependencyProperty.Register(nameof(EndPointsFirstLine), typeof(Point[]), typeof(VanishingLinesControl),
                new PropertyMetadata(new[] { OffScreen, OffScreen, OffScreen }, OnPropertyChanged));

        public static readonly DependencyProperty StartPointsSecondLineProperty
            = DependencyProperty.Register(nameof(StartPointsSecondLine), typeof(Point[]), typeof(VanishingLinesControl),
                new PropertyMetadata(new[] { OffScreen, OffScreen, OffScreen }, OnPropertyChanged));

        public static readonly DependencyProperty EndPointsSecondLineProperty
            = DependencyProperty.Register(nameof(EndPointsSecondLine), typeof(Point[]), typeof(VanishingLinesControl),
                new PropertyMetadata(new[] { OffScreen, OffScreen, OffScreen }, OnPropertyChanged));

        /// <summary>
        /// Output only, with no change callback: Update writes a fresh array here each time, with
        /// one entry per axis, scaled by the current DPI. An entry is null where
        /// LineLineIntersection gave no point.
        /// </summary>
        public static readonly DependencyProperty VanishingPointsProperty
            = DependencyProperty.Register(nameof(VanishingPoints), typeof(Point?[]), typeof(VanishingLinesControl),
                new PropertyMetadata());

        /// <summary>
        /// Indexed by axis, in the same order as TextLabels and the X, Z, Y indices, so index 0 is
        /// red X, 1 is blue Z and 2 is lime Y. Its length of three caps NumberOfDimensions.
        /// </summary>
        private static Color[] LineColors { get; } = { Colors.Red, Colors.Blue, Colors.Lime };

        private static Color HorizonColor { get; } = Colors.Orange;

        private static Point OffScreen => new Point(VanishingLine.OffScreen, VanishingLine.OffScreen);

        /// <summary>
        /// Z is index 1 rather than Y, so in two-point mode, where loops cover only indices 0 and
        /// 1, both axes the horizon needs are still present.
        /// </summary>
        private static int X { get; } = 0;

        private static int Z { get; } = 1;

        private static int Y { get; } = 2;

        private static string[] TextLabels { get; } = { "X", "Z", "Y" };

        public bool ShowHorizon
        {
            get => (bool)GetValue(ShowHorizonProperty);
            set => SetValue(ShowHorizonProperty, value);
        }

        public bool ShowDashedLineExtensions
        {
            get => (bool)GetValue(ShowDashedLineExtensionsProperty);
            set => SetValue(ShowDashedLineExtensionsProperty, value);
        }

        public bool ShowVanishingPoints
        {
            get => (bool)GetValue(ShowVanishingPointsProperty);
            set => SetValue(ShowVanishingPointsProperty, value);
        }

        public NumberOfVanishingPoints NumVanishingPoints
        {
            get => (NumberOfVanishingPoints)GetValue(NumVanishingPointsProperty);
            set => SetValue(NumVanishingPointsProperty, value);
        }

        public Point[] StartPointsFirstLine
        {
            get => (Point[])GetValue(StartPointsFirstLineProperty);
            set => SetValue(StartPointsFirstLineProperty, value);
        }

        public Point[] EndPointsFirstLine
        {
            get => (Point[])GetValue(EndPointsFirstLineProperty);
            set => SetValue(EndPointsFirstLineProperty, value);
        }

        public Point[] StartPointsSecondLine
        {
            get => (Point[])GetValue(StartPointsSecondLineProperty);
            set => SetValue(StartPointsSecondLineProperty, value);
        }

        public Point[] EndPointsSecondLine
        {
            get => (Point[])GetValue(EndPointsSecondLineProperty);
            set => SetValue(EndPointsSecondLineProperty, value);
        }

        public Point?[] VanishingPoints
        {
            get => (Point?[])GetValue(VanishingPointsProperty);
            set => SetValue(VanishingPointsProperty, value);
        }

        /// <summary>
        /// Each array holds one entry per axis and is rebuilt by Initialize; the segment and the
        /// vanishing-point circle of an axis share one brush.
        /// </summary>
        private VanishingLine[] _firstVanishingLines;
        private VanishingLine[] _secondVanishingLines;
        private EllipseGeometry[] _vanishingPointGeometries;
        private LineGeometry _horizonLineGeometry;

        private DrawingGroup _scene;

        /// <summary>
        /// Non-null only between a press that hit a line and the next mouse-up; it snapshots the
        /// press position and the line's ends at that moment.
        /// </summary>
        private MouseDragData _dragData;
        /// <summary>
        /// Tracks the line currently highlighted so that mouse moves over the same spot don't
        /// re-highlight it.
        /// </summary>
        private MouseHoverData _hoverData;
        private CursorHelper _cursor;

        public int NumberOfDimensions => NumVanishingPoints == NumberOfVanishingPoints.Three ? 3 : 2;

        /// <summary>
        /// Used only to scale the published VanishingPoints; the drawn geometry stays in unscaled
        /// control units.
        /// </summary>
        private DpiScale Dpi { get; set; }

        public VanishingLinesControl()
        {
            // Read before the control is in a visual tree; OnDpiChanged replaces it later.
            Dpi = VisualTreeHelper.GetDpi(this);

            // Must come before the SetCurrentValue calls: each one fires OnPropertyChanged, which
            // runs Update, and Update indexes the line arrays that Initialize creates.
            Initialize();

            // SetCurrentValue leaves any binding on these properties in place, unlike SetValue.
            SetCurrentValue(StartPointsFirstLineProperty, new[] { OffScreen, OffScreen, OffScreen });
            SetCurrentValue(EndPointsFirstLineProperty, new[] { OffScreen, OffScreen, OffScreen });
            SetCurrentValue(StartPointsSecondLineProperty, new[] { OffScreen, OffScreen, OffScreen });
            SetCurrentValue(EndPointsSecondLineProperty, new[] { OffScreen, OffScreen, OffScreen });
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            // Update positions the geometries inside _scene. Because the scene stays drawn, later
            // Update calls from mouse moves change what is shown without another OnRender.
            Update();
            dc.DrawDrawing(_scene);
        }

        /// <summary>
        /// The first set of lines is tested before the second, so where two lines overlap the first
        /// set wins. Only the first hit axis within a set becomes the drag.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            _dragData = null;
            var curPos = e.GetPosition(this);

            _dragData = HitTestDrag(_firstVanishingLines, StartPointsFirstLine, EndPointsFirstLine, curPos, true);
            if (_dragData != null)
            {
                e.Handled = true;
            }
            else
            {
                _dragData = HitTestDrag(_secondVanishingLines, StartPointsSecondLine, EndPointsSecondLine, curPos);
                if (_dragData != null)
                {
                    e.Handled = true;
                }
                else
                {
                    // A press that hits no line is left unhandled, so it can reach other handlers.
                    e.Handled = false;
                }
            }
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);
            var curPos = e.GetPosition(this);

            // Both sets are hit-tested because hovering highlights any line under the pointer,
            // whichever set it belongs to.
            var data = new List<MouseHoverData>();
            data.AddRange(HitTestHover(_firstVanishingLines, curPos, true));
            data.AddRange(HitTestHover(_secondVanishingLines, curPos));

            if (data.Any())
            {
                _cursor ??= new CursorHelper(Cursors.Hand);

                // Contains uses the field-wise Equals of MouseHoverData, so a new hit on the same
                // line and part counts as the current one and the highlight is not reset.
                if (!data.Contains(_hoverData))
                {
                    MouseHoverData first = data.First();
                    HighlightLine(first);
                    _hoverData = first;
                }
            }
            else if (_dragData == null)
            {
                _cursor?.Dispose();
                _cursor = null;

                if (_hoverData != null)
                {
                    HighlightLine(null);
                    _hoverData = null;
                }
            }

            if (_dragData == null) return;

            // DragLine writes into the arrays in place, which raises no property change, so Update
            // is called directly to move the lines.
            DragLine(_dragData, curPos, _dragData.FirstLines ? StartPointsFirstLine : StartPointsSecondLine, _dragData.FirstLines ? EndPointsFirstLine : EndPointsSecondLine);
            e.Handled = true;
            Update();
        }

        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseUp(e);
            // Any button release ends the drag, not only the left one.
            _dragData = null;
        }

        protected override void OnDpiChanged(DpiScale oldDpi, DpiScale newDpi)
        {
            Dpi = newDpi;
            base.OnDpiChanged(oldDpi, newDpi);
        }

        private void Initialize()
        {
            // A transparent background, unlike none, makes the whole area hit-testable, so mouse
            // events arrive between the lines too.
            Background = Brushes.Transparent;

            // A new scene replaces the old one on each call; OnPerspectiveTypeChanged then
            // invalidates the visual so OnRender draws the new one.
            _scene = new DrawingGroup();

            // create vanishing lines
            _firstVanishingLines = new VanishingLine[NumberOfDimensions];
            _secondVanishingLines = new VanishingLine[NumberOfDimensions];
            _vanishingPointGeometries = new EllipseGeometry[NumberOfDimensions];
            var vanishingPointDrawings = new GeometryDrawing[NumberOfDimensions];
            for (int i = 0; i < NumberOfDimensions; i++)
            {
                var brush = new SolidColorBrush(LineColors[i]);
                _firstVanishingLines[i] = new VanishingLine(TextLabels[i], brush);
                _scene.Children.Add(_firstVanishingLines[i].Drawing);

                _secondVanishingLines[i] = new VanishingLine(TextLabels[i], brush);
                _scene.Children.Add(_secondVanishingLines[i].Drawing);

                var pen = new Pen(brush, VanishingLine.DashedLineThickness);
                // Created at the origin; Update moves the centre to the computed point or off
                // screen.
                _vanishingPointGeometries[i] = new EllipseGeometry(new Point(), VanishingLine.PointRadius, VanishingLine.PointRadius);
                vanishingPointDrawings[i] = new GeometryDrawing(Brushes.Transparent, pen, _vanishingPointGeometries[i]);
                _scene.Children.Add(vanishingPointDrawings[i]);
            }

            // vanishing point horizon line
            var horizonPen = new Pen(new SolidColorBrush(HorizonColor), VanishingLine.DashedLineThickness);
            horizonPen.DashStyle = VanishingLine.DashedLineDashStyle;
            _horizonLineGeometry = new LineGeometry();
            var horizonLineDrawing = new GeometryDrawing(Brushes.Transparent, horizonPen, _horizonLineGeometry);
            // Added last, so the horizon draws on top of the lines and point circles.
            _scene.Children.Add(horizonLineDrawing);
        }

        private void Update()
        {
            for (int view = 0; view < NumberOfDimensions; view++)
            {
                _firstVanishingLines[view].ShowDashedLines = ShowDashedLineExtensions;
                _secondVanishingLines[view].ShowDashedLines = ShowDashedLineExtensions;

                // Stored points are fractions of the control's size: in an 800 by 600 control,
                // (0.5, 0.25) becomes (400, 150).
                var pixelScale = new ScaleTransform(ActualWidth, ActualHeight);

                _firstVanishingLines[view].StartPoint = pixelScale.Value.Transform(StartPointsFirstLine[view]);
                _firstVanishingLines[view].EndPoint = pixelScale.Value.Transform(EndPointsFirstLine[view]);
                _secondVanishingLines[view].StartPoint = pixelScale.Value.Transform(StartPointsSecondLine[view]);
                _secondVanishingLines[view].EndPoint = pixelScale.Value.Transform(EndPointsSecondLine[view]);
            }

            // Intersections are taken from the pixel-space lines just set, so they come out in
            // control units.
            var points = ComputeVanishingPoints();

            for (int i = 0; i < NumberOfDimensions; i++)
            {
                // A hidden or missing point is moved off screen rather than removed from the
                // scene.
                if (ShowVanishingPoints && points[i].HasValue)
                {
                    _vanishingPointGeometries[i].Center = points[i].Value;
                }
                else
                {
                    _vanishingPointGeometries[i].Center = OffScreen;
                }
            }

            // The horizon needs the X and Z points, which exist in both modes. It spans the full
            // width, with each end's y taken from SolveLinearEquation on those two points at x = 0
            // and x = ActualWidth.
            if (ShowHorizon && points[X].HasValue && points[Z].HasValue)
            {
                _horizonLineGeometry.StartPoint = new Point(0, VanishingLineMathHelpers.SolveLinearEquation(points[X].Value, points[Z].Value, 0));
                _horizonLineGeometry.EndPoint = new Point(ActualWidth, VanishingLineMathHelpers.SolveLinearEquation(points[X].Value, points[Z].Value, ActualWidth));
            }
            else
            {
                _horizonLineGeometry.StartPoint = OffScreen;
                _horizonLineGeometry.EndPoint = OffScreen;
            }

            // Only the published copy is scaled; the circle centres were already assigned unscaled
            // values. At 150% scaling, (400, 150) is published as (600, 225).
            var dpiScale = new ScaleTransform(Dpi.DpiScaleX, Dpi.DpiScaleY);

            for (int i = 0; i < NumberOfDimensions; i++)
            {
                if (points[i].HasValue)
                {
                    points[i] = dpiScale.Transform(points[i].Value);
                }
            }

            VanishingPoints = points;
        }

        /// <summary>
        /// Reads the StartPoint and EndPoint last assigned by Update, so calling it before any
        /// Update uses whatever those lines held then.
        /// </summary>
        public Point?[] ComputeVanishingPoints()
        {
            var points = new Point?[NumberOfDimensions];
            for (int i = 0; i < NumberOfDimensions; i++)
            {
                points[i] = VanishingLineMathHelpers.LineLineIntersection(_firstVanishingLines[i], _secondVanishingLines[i]);
            }

            return points;
        }

        /// <summary>
        /// Returns every axis in the set whose line reports a hit, in ascending axis order, each
        /// tagged with which set it came from.
        /// </summary>
        private IEnumerable<(bool firstLines, int axisIndex, VanishingLine.HitResult hit)> HitTest(IReadOnlyList<VanishingLine> lines, Point p, bool firstLines = false)
        {
            var retValue = new List<(bool, int, VanishingLine.HitResult hit)>();
            for (int i = 0; i < NumberOfDimensions; i++)
            {
                var hit = lines[i].HitTest(p);
                if (hit != VanishingLine.HitResult.None)
                {
                    retValue.Add((firstLines, i, hit));
                }
            }
            return retValue;
        }

        private IEnumerable<MouseHoverData> HitTestHover(IReadOnlyList<VanishingLine> lines, Point p, bool firstLines = false)
        {
            return HitTest(lines, p, firstLines).Select(x => new MouseHoverData(x)).ToList();
        }

        /// <summary>
        /// Keeps only the first hit, the lowest axis index, or null when nothing is hit. It records
        /// the press position and that line's current fractional ends as the base for later drag
        /// offsets.
        /// </summary>
        private MouseDragData HitTestDrag(IReadOnlyList<VanishingLine> lines, IReadOnlyList<Point> startPoints, IReadOnlyList<Point> endPoints, Point p, bool firstLines = false)
        {
            return HitTest(lines, p, firstLines).Select(x => new MouseDragData(x, p, startPoints[x.axisIndex], endPoints[x.axisIndex])).FirstOrDefault();
        }

        /// <summary>
        /// Offsets are measured from the press position and added to the snapshot, never to the
        /// current values, so repeated moves don't accumulate. In an 800-wide control, an 80-pixel
        /// move gives 0.1, and a start x of 0.95 is clamped to 1.
        /// </summary>
        private void DragLine(MouseDragData dragData, Point currentPosition, Point[] startPoints, Point[] endPoints)
        {
            var xOffset = (currentPosition.X - dragData.Position.X) / ActualWidth;
            var yOffset = (currentPosition.Y - dragData.Position.Y) / ActualHeight;

            // A hit on the line body moves both ends together; a hit on one end moves only that
            // end.
            if (dragData.HitResult == VanishingLine.HitResult.StartPoint || dragData.HitResult == VanishingLine.HitResult.Line)
            {
                // Array elements are variables, so setting X on them changes the stored point
                // itself without a property change notification.
                startPoints[dragData.LineIndex].X = MathHelpers.Clamp(dragData.StartPoint.X + xOffset, 0, 1);
                startPoints[dragData.LineIndex].Y = MathHelpers.Clamp(dragData.StartPoint.Y + yOffset, 0, 1);
            }

            if (dragData.HitResult == VanishingLine.HitResult.EndPoint || dragData.HitResult == VanishingLine.HitResult.Line)
            {
                endPoints[dragData.LineIndex].X = MathHelpers.Clamp(dragData.EndPoint.X + xOffset, 0, 1);
                endPoints[dragData.LineIndex].Y = MathHelpers.Clamp(dragData.EndPoint.Y + yOffset, 0, 1);
            }
        }

        private void HighlightLine(MouseHoverData data)
        {
            // All highlights are cleared first, so at most one line part is highlighted
            // afterwards; a null argument only clears.
            for (var i = 0; i < NumberOfDimensions; i++)
            {
                _firstVanishingLines[i].Highlight = VanishingLine.HitResult.None;
                _secondVanishingLines[i].Highlight = VanishingLine.HitResult.None;
            }

            if (data == null) return;

            if (data.FirstLines)
            {
                _firstVanishingLines[data.LineIndex].Highlight = data.HitResult;
            }
            else
            {
                _secondVanishingLines[data.LineIndex].Highlight = data.HitResult;
            }
        }

        private static void OnPropertyChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            (d as VanishingLinesControl)?.Update();
        }

        private static void OnPerspectiveTypeChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            // Initialize re-sizes the per-axis arrays to the new NumberOfDimensions; the point
            // arrays keep three entries, so indexing them stays in range.
            if (d is not VanishingLinesControl control) return;

            control.Initialize();
            control.InvalidateVisual();
        }

        #region IDispose

        private bool _disposedValue;

        /// <summary>
        /// Only the cursor helper is released; the flag makes repeated calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    _cursor?.Dispose();
                }

                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        private abstract class MouseData
        {
            public override bool Equals(object value)
            {
                if (value is null)
                {
                    return false;
                }

                if (ReferenceEquals(this, value))
                {
                    return true;
                }

                // Requires the exact same runtime type, so hover data never equals drag data, even
                // for the same line and part.
                return value.GetType() == GetType() && IsEqual((MouseData)value);
            }

            public abstract bool IsEqual(MouseData data);

            public override int GetHashCode()
            {
                // Subclasses override this with field-based hashes.
                return 0;
            }
        }

        /// <summary>
        /// One hit: which set, which axis, and which part of the line was hit.
        /// </summary>
        private class MouseHoverData : MouseData
        {
            public readonly bool FirstLines;
            public readonly int LineIndex;
            public readonly VanishingLine.HitResult HitResult;

            public MouseHoverData((bool firstLines, int lineIndex, VanishingLine.HitResult hitResult) data)
            {
                (bool firstLines, int lineIndex, VanishingLine.HitResult hitResult) = data;

                FirstLines = firstLines;
                LineIndex = lineIndex;
                HitResult = hitResult;
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    // Combines the fields by multiplying by 7 and adding, starting from 13;
                    // unchecked lets the sum wrap instead of throwing.
                    var hash = 13;
                    hash = (hash * 7) + FirstLines.GetHashCode();
                    hash = (hash * 7) + LineIndex.GetHashCode();
                    hash = (hash * 7) + HitResult.GetHashCode();
                    return hash;
                }
            }

            public override bool IsEqual(MouseData data)
            {
                if (data is not MouseHoverData other)
                    return false;

                return Equals(FirstLines, other.FirstLines) &&
                       Equals(LineIndex, other.LineIndex) &&
                       Equals(HitResult, other.HitResult);
            }
        }

        /// <summary>
        /// Adds the press position and the line's fractional start and end at press time, which
        /// DragLine offsets from.
        /// </summary>
        private class MouseDragData : MouseHoverData
        {
            public readonly Point Position;
            public readonly Point StartPoint;
            public readonly Point EndPoint;

            public MouseDragData((bool firstLines, int lineIndex, VanishingLine.HitResult hitResult) data, Point position, Point startPoint, Point endPoint) : base(data)
            {
                Position = position;
                StartPoint = startPoint;
                EndPoint = endPoint;
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    var hash = 13;
                    hash = (hash * 7) + FirstLines.GetHashCode();
                    hash = (hash * 7) + LineIndex.GetHashCode();
                    hash = (hash * 7) + HitResult.GetHashCode();
                    hash = (hash * 7) + Position.GetHashCode();
                    hash = (hash * 7) + StartPoint.GetHashCode();
                    hash = (hash * 7) + EndPoint.GetHashCode();
                    return hash;
                }
            }

            /// <summary>
            /// Compares the snapshot fields as well as the hit fields, so two drags on the same
            /// line part from different presses are not equal.
            /// </summary>
            public override bool IsEqual(MouseData data)
            {
                if (data is not MouseDragData other)
                    return false;

                return Equals(FirstLines, other.FirstLines) &&
                       Equals(LineIndex, other.LineIndex) &&
                       Equals(HitResult, other.HitResult) &&
                       Equals(Position, other.Position) &&
                       Equals(StartPoint, other.StartPoint) &&
                       Equals(EndPoint, other.EndPoint);
            }
        }
    }
}
