/*
 * Keeps a latitude choice in step across a named major latitude, its numeric value and a display
 * name, turns longitude text into a number, and moves two marker lines to match. Setting
 * SelectedMajorLatitude writes its name and looks up its value. Setting SelectedMajorLatitudeValue
 * snaps to a major latitude that lies within EPSILON; otherwise it clears the selection and moves
 * the precise latitude line. The callbacks call into one another, and the loop ends because a
 * dependency property callback fires only when the value actually changes.
 */
namespace Daldarix.UI.SunSkyEnvironment
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    using Daldarix.Common.Base.GeometryMath;
    using Daldarix.Common.Base.Types;

    /// <summary>
    /// Interaction logic for LatitudeSelectorControl.xaml
    /// </summary>
    public partial class LatitudeSelectorControl : UserControl
    {
        /// <summary>
        /// Defaults to None, so a new control shows no major latitude.
        /// </summary>
        public static readonly DependencyProperty SelectedMajorLatitudeProperty = DependencyProperty.Register(
            "SelectedMajorLatitude",
            typeof(MajorLatitude),
            typeof(LatitudeSelectorControl),
            new UIPropertyMetadata(
                MajorLatitude.None,
                OnSelectedMajorLatitudePropertyChanged));

        public static readonly DependencyProperty SelectedMajorLongitudeProperty = DependencyProperty.Register(
            "SelectedMajorLongitude",
            typeof(string),
            typeof(LatitudeSelectorControl),
            new UIPropertyMetadata(
                string.Empty,
                OnSelectedMajorLongitudePropertyChanged));

        /// <summary>
        /// Registered read-only, so only this control can set the name, through the key. Its
        /// default, the text of None, matches the default of SelectedMajorLatitude.
        /// </summary>
        public static readonly DependencyPropertyKey SelectedMajorLatitudeNamePropertyKey = DependencyProperty.RegisterReadOnly(
            "SelectedMajorLatitudeName",
            typeof(string),
            typeof(LatitudeSelectorControl),
            new UIPropertyMetadata(
                MajorLatitude.None.ToString()));

        public static readonly DependencyProperty SelectedMajorLatitudeNameProperty = SelectedMajorLatitudeNamePropertyKey.DependencyProperty;

        public static readonly DependencyProperty SelectedMajorLatitudeValueProperty = DependencyProperty.Register(
            "SelectedMajorLatitudeValue",
            typeof(double),
            typeof(LatitudeSelectorControl),
            new UIPropertyMetadata(
                double.NaN,
                OnSelectedMajorLatitudeValueChanged));

        public static readonly DependencyProperty LongitudeValueProperty = DependencyProperty.Register(
            "LongitudeValue",
            typeof(double),
            typeof(LatitudeSelectorControl),
            new UIPropertyMetadata(
                double.NaN,
                OnLongitudeValuePropertyChanged));

        /// <summary>
        /// The tolerance within which a latitude value counts as equal to an entry in
        /// SunAngleCalculator.MajorLatitudeValues.
        /// </summary>
        private const double EPSILON = 0.001;

        public LatitudeSelectorControl()
        {
            this.InitializeComponent();
        }

        public MajorLatitude SelectedMajorLatitude
        {
            get
            {
                return (MajorLatitude)this.GetValue(SelectedMajorLatitudeProperty);
            }

            set
            {
                this.SetValue(SelectedMajorLatitudeProperty, value);
            }
        }

        public string SelectedMajorLongitude
        {
            get
            {
                return (string)this.GetValue(SelectedMajorLongitudeProperty);
            }

            set
            {
                this.SetValue(SelectedMajorLongitudeProperty, value);
            }
        }

        public string SelectedMajorLatitudeName
        {
            get
            {
                return (string)this.GetValue(SelectedMajorLatitudeNameProperty);
            }

            private set
            {
                this.SetValue(SelectedMajorLatitudeNamePropertyKey, value);
            }
        }

        public double SelectedMajorLatitudeValue
        {
            get
            {
                return (double)this.GetValue(SelectedMajorLatitudeValueProperty);
            }

            set
            {
                this.SetValue(SelectedMajorLatitudeValueProperty, value);
            }
        }

        public double LongitudeValue
        {
            get
            {
                return (double)this.GetValue(LongitudeValueProperty);
            }

            set
            {
                this.SetValue(LongitudeValueProperty, value);
            }
        }

        /// <summary>
        /// Dependency property callbacks are static, so each one casts the owner and forwards to
        /// the matching instance method.
        /// </summary>
        private static void OnSelectedMajorLatitudePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((LatitudeSelectorControl)d).OnSelectedMajorLatitudePropertyChanged(e);
        }

        private static void OnSelectedMajorLongitudePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((LatitudeSelectorControl)d).OnSelectedMajorLongitudePropertyChanged(e);
        }

        private static void OnSelectedMajorLatitudeValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((LatitudeSelectorControl)d).OnSelectedMajorLatitudeValueChanged(e);
        }

        private static void OnLongitudeValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((LatitudeSelectorControl)d).OnLongitudeValuePropertyChanged(e);
        }

        private void OnSelectedMajorLatitudeValueChanged(DependencyPropertyChangedEventArgs e)
        {
            var newLatitude = (double)e.NewValue;

            // NaN is tested first. Like any value with no major latitude within EPSILON, it falls
            // to the else branch.
            if (!double.IsNaN(newLatitude)
                && SunAngleCalculator.MajorLatitudeValues.Any(x => Math.Abs(x.Value - newLatitude) < EPSILON))
            {
                // If several entries match, First takes the earliest in the dictionary's order.
                // The Any check above ensures a match exists, so First cannot throw here.
                var selectedMajorLatitude = SunAngleCalculator.MajorLatitudeValues.First(x => Math.Abs(x.Value - newLatitude) < EPSILON);
                this.SelectedMajorLatitude = selectedMajorLatitude.Key;
            }
            else
            {
                this.SelectedMajorLatitude = MajorLatitude.None;
                // Maps latitude linearly onto a range 185 units tall, north at the top: 90 gives
                // 0, 0 gives 92.5 and -90 gives 185. The line moves only here, not when the value
                // snaps to a major latitude.
                this.preciseLatitudeLineOffsetY.Y = ((-newLatitude / 180.0) + 0.5) * 185.0;
            }
        }

        private void OnSelectedMajorLatitudePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            var newLatitude = (MajorLatitude)e.NewValue;
            this.SelectedMajorLatitudeName = newLatitude.ToString();

            if (newLatitude != MajorLatitude.None)
            {
                // If this changes the value, OnSelectedMajorLatitudeValueChanged runs and finds
                // this same entry. It sets SelectedMajorLatitude to the value it already holds, so
                // no further callback fires. Choosing None leaves the numeric value as it was.
                this.SelectedMajorLatitudeValue = SunAngleCalculator.MajorLatitudeValues[newLatitude];
            }
        }

        private void OnSelectedMajorLongitudePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            double longitude;

            // TryParse uses the current culture. Text that does not parse leaves LongitudeValue
            // unchanged and does not throw.
            if (double.TryParse((string)e.NewValue, out longitude))
            {
                this.LongitudeValue = longitude;
            }
        }

        private void OnLongitudeValuePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            var longitude = (double)e.NewValue;
            // A linear map to the x coordinate of the curve's second control point: 0 gives 200,
            // 180 gives 615 and -180 gives -215.
            var offsetY = (415.0 * longitude / 180.0) + 200.0;
            // The path runs from (201,0) to (201,250), so the control point bends it sideways with
            // longitude. InvariantCulture keeps a period as the decimal separator, because the
            // path syntax uses commas between coordinates.
            preciseLongitudeLine.Data = Geometry.Parse(string.Format(CultureInfo.InvariantCulture, "M 201,0 C 201,0 {0},105 201,250", offsetY));
        }
    }
}
