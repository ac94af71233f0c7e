/*
 * Draws a horizontal ruler for the frame range ViewStart..ViewEnd and publishes the pixel spacing
 * of its ticks as TickWidth. Any change to the range or to TickLength, and any resize, recomputes
 * TickWidth at once, and the AffectsRender flags then cause a redraw of the ticks, each labelled
 * with its frame value in the current culture.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace Daldarix.Common.Animation.AnimationUi.Timeline
{
    /// <summary>
    /// The timeline's ruler: a tick every TickLength frames between ViewStart and ViewEnd, labelled
    /// with the frame. TickWidth is the pixel distance between two ticks, which the drag panels use to
    /// place keyframes and animations.
    /// </summary>
    public class TimelineRuler : FrameworkElement
    {
        /// <summary>
        /// Left margin in pixels. ViewStart is drawn at x = 10 and ViewEnd at the right edge,
        /// because TickWidth is computed from the width minus this margin.
        /// </summary>
        private const double DEADSPACE = 10d;

        public static readonly DependencyProperty ViewStartProperty =
            DependencyProperty.Register("ViewStart", typeof (double), typeof (TimelineRuler),
                                        new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsRender, ScaleChanged));

        public static readonly DependencyProperty ViewEndProperty =
            DependencyProperty.Register("ViewEnd", typeof (double), typeof (TimelineRuler),
                                        new FrameworkPropertyMetadata(20d, FrameworkPropertyMetadataOptions.AffectsRender, ScaleChanged));

        public static readonly DependencyProperty TickLengthProperty =
            DependencyProperty.Register("TickLength", typeof (double), typeof (TimelineRuler),
                                        new FrameworkPropertyMetadata(1d, FrameworkPropertyMetadataOptions.AffectsRender, ScaleChanged));

        /// <summary>
        /// Has no render flag and no change callback. It is an output that UpdateTickWidth writes
        /// for other elements to bind to.
        /// </summary>
        public static readonly DependencyProperty TickWidthProperty =
            DependencyProperty.Register("TickWidth", typeof (double), typeof (TimelineRuler), new PropertyMetadata(0d));

        public double ViewStart
        {
            get => (double) GetValue(ViewStartProperty);
            set => SetValue(ViewStartProperty, value);
        }

        public double ViewEnd
        {
            get => (double) GetValue(ViewEndProperty);
            set => SetValue(ViewEndProperty, value);
        }

        public double TickLength
        {
            get => (double) GetValue(TickLengthProperty);
            set => SetValue(TickLengthProperty, value);
        }

        public double TickWidth
        {
            get => (double) GetValue(TickWidthProperty);
            set => SetValue(TickWidthProperty, value);
        }

        private static void ScaleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TimelineRuler) d).UpdateTickWidth();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            UpdateTickWidth();
        }

        private void UpdateTickWidth()
        {
            double span = ViewEnd - ViewStart;
            // Example: a ruler 210 px wide with range 0..20 and TickLength 1 gives (210 - 10) * 1
            // / 20 = 10 px per tick. An empty or inverted range gives 0, and OnRender then draws
            // nothing.
            TickWidth = span > 0 ? (ActualWidth - DEADSPACE) * TickLength / span : 0d;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (TickLength <= 0 || TickWidth <= 0)
            {
                return;
            }

            var pen = new Pen(Brushes.Gray, 1);
            // Snaps to the first multiple of TickLength at or after ViewStart: ViewStart 2.5 with
            // TickLength 2 gives ceil(1.25) * 2 = 4.
            double first = Math.Ceiling(ViewStart / TickLength) * TickLength;
            for (double time = first; time <= ViewEnd; time += TickLength)
            {
                // Pixel position of a frame. With the 10 px example, frame 5 lands at 10 + 5 * 10
                // / 1 = 60.
                double x = DEADSPACE + (time - ViewStart) * TickWidth / TickLength;
                drawingContext.DrawLine(pen, new Point(x, 0), new Point(x, 6));
                var text = new FormattedText(time.ToString(CultureInfo.CurrentCulture), CultureInfo.CurrentCulture,
                                             FlowDirection.LeftToRight, new Typeface("Segoe UI"), 10, Brushes.Gray);
                drawingContext.DrawText(text, new Point(x + 2, 6));
            }
        }
    }
}
