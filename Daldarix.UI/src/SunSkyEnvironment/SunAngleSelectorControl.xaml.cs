/*
 * Positions a sun icon on an arc according to SunAngle, given in degrees from 0 to 180, and lays
 * out five marker elements at 0, 45, 90, 135 and 180 degrees along the same arc. GetSunPosition
 * turns an angle into a point on sunCanvas scaled by the canvas's actual size, and both the marker
 * layout and the icon placement center their element on that point using the element's own
 * ActualWidth and ActualHeight. The Loaded handler places the markers and re-places the icon for
 * the current SunAngle; after that, each SunAngle change moves only the icon. The brush and icon
 * size properties carry appearance values defaulting to red, gray and 16.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Daldarix.Common.Base.Maths;

namespace Daldarix.UI.SunSkyEnvironment
{
    /// <summary>
    /// Interaction logic for SunAngleSelectorControl.xaml
    /// </summary>
    public partial class SunAngleSelectorControl
    {
        /// <summary>
        /// Registered with a change callback, so setting SunAngle from code or a binding
        /// immediately repositions the icon.
        /// </summary>
        public static readonly DependencyProperty SunAngleProperty = DependencyProperty.Register( "SunAngle", typeof(double), typeof(SunAngleSelectorControl), new PropertyMetadata(OnSunAngleChanged));

        public double SunAngle
        {
            get { return (double)GetValue(SunAngleProperty); }
            set { SetValue(SunAngleProperty, value);}
        }

        /// <summary>
        /// The property system calls this static callback with the owning control as d; it casts d
        /// and forwards the new value to the instance overload.
        /// </summary>
        private static void OnSunAngleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SunAngleSelectorControl)d).OnSunAngleChanged((double)e.NewValue);
        }

        public static readonly DependencyProperty SunIconBrushProperty = DependencyProperty.Register(
            "SunIconBrush", typeof(Brush), typeof(SunAngleSelectorControl),
            new PropertyMetadata(new SolidColorBrush(Colors.Red)));

        public Brush SunIconBrush
        {
            get { return (Brush)GetValue(SunIconBrushProperty); }
            set { SetValue(SunIconBrushProperty, value); }
        }

        public static readonly DependencyProperty DisabledSunIconBrushProperty = DependencyProperty.Register(
            "DisabledSunIconBrush", typeof(Brush), typeof(SunAngleSelectorControl),
            new PropertyMetadata(new SolidColorBrush(Colors.Gray)));

        public Brush DisabledSunIconBrush
        {
            get { return (Brush)GetValue(DisabledSunIconBrushProperty); }
            set { SetValue(DisabledSunIconBrushProperty, value); }
        }

        public static readonly DependencyProperty SunIconHeightProperty = DependencyProperty.Register(
            "SunIconHeight", typeof(double), typeof(SunAngleSelectorControl),
            new PropertyMetadata(16d));

        public double SunIconHeight
        {
            get { return (double)GetValue(SunIconHeightProperty); }
            set { SetValue(SunIconHeightProperty, value); }
        }

        public static readonly DependencyProperty SunIconWidthProperty = DependencyProperty.Register(
            "SunIconWidth", typeof(double), typeof(SunAngleSelectorControl),
            new PropertyMetadata(16d));

        public double SunIconWidth
        {
            get { return (double)GetValue(SunIconWidthProperty); }
            set { SetValue(SunIconWidthProperty, value); }
        }

        public static readonly DependencyProperty SunPathBrushProperty = DependencyProperty.Register(
            "SunPathBrush", typeof(Brush), typeof(SunAngleSelectorControl),
            new PropertyMetadata(new SolidColorBrush(Colors.Red)));

        public Brush SunPathBrush
        {
            get { return (Brush)GetValue(SunPathBrushProperty); }
            set { SetValue(SunPathBrushProperty, value); }
        }

        public SunAngleSelectorControl()
        {
            InitializeComponent();
            // Positioning waits for Loaded because the canvas and element ActualWidth and
            // ActualHeight read during placement are zero before the first layout pass.
            Loaded += OnSunAngleSelectorLoaded;
        }

        private void OnSunAngleSelectorLoaded(object sender, RoutedEventArgs e)
        {
            SetSunAngleCheckboxPosition(sunAngle0, 0);
            SetSunAngleCheckboxPosition(sunAngle45, 45);
            SetSunAngleCheckboxPosition(sunAngle90, 90);
            SetSunAngleCheckboxPosition(sunAngle135, 135);
            SetSunAngleCheckboxPosition(sunAngle180, 180);

            // Repeats the icon placement here, since any placement triggered by a SunAngle change
            // before loading was computed with zero sizes.
            OnSunAngleChanged(SunAngle);
        }

        /// <summary>
        /// Out-of-range angles are clamped for drawing rather than rejected: -10 is drawn at 0 and
        /// 200 at 180, while the stored SunAngle itself is left unchanged.
        /// </summary>
        private void OnSunAngleChanged(double angle)
        {
            if (angle < 0.0)
                angle = 0.0;

            if (angle > 180.0)
                angle = 180.0;

            var position = GetSunPosition(angle);

            Canvas.SetLeft(sunIcon, position.X - sunIcon.ActualWidth/2);
            Canvas.SetTop(sunIcon, position.Y - sunIcon.ActualHeight/2);
        }

        /// <summary>
        /// Angle 0 maps to x=1, y=1, the bottom-right corner; 90 gives x=0.5, y=0, the top middle;
        /// 180 gives x=0, y=1, the bottom-left. The sine is subtracted from 1 because canvas Y
        /// grows downward.
        /// </summary>
        private System.Drawing.PointF GetSunPosition(double angle)
        {
            // create a semicircle of 180 degrees, centered at the bottom middle
            var angleRads = MathHelpers.DegreesToRadians((float)angle);
            var x = (1 + System.Math.Cos(angleRads))/2; // find x location
            var y = 1 - System.Math.Sin(angleRads);     // find y location

            // Each axis is scaled separately, so the arc is a half-ellipse unless the canvas is
            // twice as wide as it is tall; on a 200 by 100 canvas, 45 degrees lands at about
            // (170.7, 29.3).
            var posX = (float)(x * sunCanvas.ActualWidth);
            var posY = (float)(y * sunCanvas.ActualHeight);

            return new System.Drawing.PointF(posX, posY);
        }

        /// <summary>
        /// Subtracting half the element's actual size centers it on the arc point instead of
        /// putting its top-left corner there.
        /// </summary>
        private void SetSunAngleCheckboxPosition(FrameworkElement element, double angle)
        {
            var position = GetSunPosition(angle);

            Canvas.SetLeft(element, position.X - element.ActualWidth / 2);
            Canvas.SetTop(element, position.Y - element.ActualHeight / 2);
        }

    }
}
