/*
 * A templated content control that sizes two grid definitions from its template so the drawing
 * area fits a maximum pixel resolution and, optionally, a fixed aspect ratio. OnApplyTemplate
 * finds PART_Row and PART_Column. Each measure pass converts the available size to device pixels
 * and clamps it to MaximumResolution. When LockAspect is set, it also trims one side to
 * AspectRatio. The result is written back in device-independent units to the column width and row
 * height before the content is measured normally. Zoom, DrawControl and Overlay are only stored
 * here.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Daldarix.Presentation.BasicControls
{
    [TemplatePart(Name = "PART_Column", Type = typeof(ColumnDefinition))]
    [TemplatePart(Name = "PART_Row", Type = typeof(RowDefinition))]
    public class DrawControlContainer : ContentControl
    {
        public static readonly DependencyProperty AspectRatioProperty;
        public static readonly DependencyProperty LockAspectProperty;
        public static readonly DependencyProperty MaximumResolutionProperty;
        public static readonly DependencyProperty ZoomProperty;
        public static readonly DependencyProperty DrawControlProperty;
        public static readonly DependencyProperty OverlayProperty;

        private RowDefinition rowDefinition;
        private ColumnDefinition columnDefinition;

        static DrawControlContainer()
        {
            // All four sizing properties affect measure and arrange, so changing any of them
            // re-runs MeasureOverride. The default AspectRatio is 16:9, about 1.778.
            AspectRatioProperty = DependencyProperty.Register("AspectRatio", typeof(double),
                typeof(DrawControlContainer),
                new FrameworkPropertyMetadata(16.0 / 9.0,
                    FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));

            LockAspectProperty = DependencyProperty.Register("LockAspect", typeof(bool), typeof(DrawControlContainer),
                new FrameworkPropertyMetadata(false,
                    FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));
            // Infinite by default. That makes MeasureOverride take its early return and leave the
            // template parts untouched until a finite resolution is set.
            MaximumResolutionProperty = DependencyProperty.Register("MaximumResolution", typeof(Size),
                typeof(DrawControlContainer),
                new FrameworkPropertyMetadata(
                    new Size(double.PositiveInfinity, double.PositiveInfinity),
                    FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));

            ZoomProperty = DependencyProperty.Register("Zoom", typeof(double), typeof(DrawControlContainer),
                new FrameworkPropertyMetadata(1.0,
                    FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));

            DrawControlProperty = DependencyProperty.Register("DrawControl", typeof(DrawControl),
                typeof(DrawControlContainer), new PropertyMetadata(null));

            OverlayProperty = DependencyProperty.Register("Overlay", typeof(Panel), typeof(DrawControlContainer),
                new PropertyMetadata(null));

            DefaultStyleKeyProperty.OverrideMetadata(typeof(DrawControlContainer),
                new FrameworkPropertyMetadata(typeof(DrawControlContainer)));

        }


        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Missing or differently typed parts become null and are then skipped in
            // MeasureOverride.
            rowDefinition = GetTemplateChild("PART_Row") as RowDefinition;
            columnDefinition = GetTemplateChild("PART_Column") as ColumnDefinition;
        }

        public double AspectRatio
        {
            get { return (double)GetValue(AspectRatioProperty); }
            set { SetValue(AspectRatioProperty, value); }
        }

        public bool LockAspect
        {
            get { return (bool)GetValue(LockAspectProperty); }
            set { SetValue(LockAspectProperty, value); }
        }

        public Size MaximumResolution
        {
            get { return (Size)GetValue(MaximumResolutionProperty); }
            set { SetValue(MaximumResolutionProperty, value); }
        }

        public double Zoom
        {
            get { return (double)GetValue(ZoomProperty); }
            set { SetValue(ZoomProperty, value); }
        }

        public DrawControl DrawControl
        {
            get { return (DrawControl)GetValue(DrawControlProperty); }
            set { SetValue(DrawControlProperty, value); }
        }

        public Panel Overlay
        {
            get { return (Panel)GetValue(OverlayProperty); }
            set { SetValue(OverlayProperty, value); }
        }

        protected override Size MeasureOverride(Size constraint)
        {
            // A zero or infinite maximum in either direction disables sizing. A finite constraint
            // is then returned as the desired size and an infinite one gives (0, 0), without
            // calling the base measure.
            if (Math.Abs(MaximumResolution.Width) < double.Epsilon ||
                (Math.Abs(MaximumResolution.Height) < double.Epsilon) ||
                double.IsInfinity(MaximumResolution.Width) || double.IsInfinity(MaximumResolution.Height))
            {
                if (!double.IsInfinity(constraint.Width) && !double.IsInfinity(constraint.Height))
                {
                    return constraint;
                }
                else
                {
                    return new Size(0, 0);
                }
            }

            var dpi = VisualTreeHelper.GetDpi(this);

            // Works in device pixels so MaximumResolution limits real pixels. Example: a 1000 x
            // 800 constraint at scale 1.5 is 1500 x 1200, and a maximum of 1920 x 1080 clamps it
            // to 1500 x 1080.
            var scaledConstraint = new Size(constraint.Width * dpi.DpiScaleX,
                constraint.Height * dpi.DpiScaleY);

            var newSize = new Size(Math.Min(scaledConstraint.Width, MaximumResolution.Width),
                Math.Min(scaledConstraint.Height, MaximumResolution.Height));
            if (LockAspect)
            {
                // Only the side that exceeds the ratio is shortened. Continuing the example with
                // 16:9, 1500 is not above 1.778 x 1080 = 1920. However, 1080 is above 1500 / 1.778
                // = 843.75, so the height becomes 843.
                if (newSize.Width > AspectRatio * newSize.Height)
                {
                    // The 0.0001 nudge keeps a quotient that should be a whole number but lands
                    // just below it, such as 1079.9999, from flooring one pixel short.
                    newSize = new Size(Math.Floor(AspectRatio * newSize.Height + 0.0001), newSize.Height);
                }
                else if (newSize.Height > newSize.Width / AspectRatio)
                {
                    newSize = new Size(newSize.Width, Math.Floor(newSize.Width / AspectRatio + 0.0001));
                }
            }
            if (columnDefinition != null)
            {
                // Pixels are divided back by the scale because GridLength is in device-independent
                // units; the example gives a column 1000 wide and a row 562 high.
                columnDefinition.Width = new GridLength(newSize.Width / dpi.DpiScaleX);
            }
            if (rowDefinition != null)
            {
                rowDefinition.Height = new GridLength(newSize.Height / dpi.DpiScaleY);
            }

            // The base measure still receives the original constraint, so the clamped size reaches
            // the content only through the updated grid definitions.
            return base.MeasureOverride(constraint);
        }
    }
}
