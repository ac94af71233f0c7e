using System.Windows;

namespace Daldarix.Presentation.BasicControls
{
    /// <summary>
    /// The slider-style settings the animation wizard's pages give a number box, under the names they use.
    /// </summary>
    public partial class NumericTextBox
    {
        public static readonly DependencyProperty DecimalPrecisionProperty =
            DependencyProperty.Register(nameof(DecimalPrecision),
                                        typeof(int),
                                        typeof(NumericTextBox),
                                        new PropertyMetadata(2, OnDecimalPrecisionChanged));

        public double Minimum
        {
            get { return MinValue; }
            set { MinValue = value; }
        }

        public double Maximum
        {
            get { return MaxValue; }
            set { MaxValue = value; }
        }

        /// <summary>
        /// Value change per pixel of drag (the Sensitivity).
        /// </summary>
        public double IncrementalSliderIncrement
        {
            get { return Sensitivity; }
            set { Sensitivity = value; }
        }

        /// <summary>
        /// Digits after the decimal point; sets the NumberFormat.
        /// </summary>
        public int DecimalPrecision
        {
            get { return (int)GetValue(DecimalPrecisionProperty); }
            set { SetValue(DecimalPrecisionProperty, value); }
        }

        /// <summary>
        /// The drag changes the value linearly.
        /// </summary>
        public bool Logarithmic { get; set; }

        /// <summary>
        /// The drag writes the value as it moves.
        /// </summary>
        public bool IncrementalSliderUpdatesValue { get; set; } = true;

        /// <summary>
        /// Each drag starts again from where the mouse went down.
        /// </summary>
        public bool IncrementalSliderResetsOnMouseUp { get; set; } = true;

        private static void OnDecimalPrecisionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((NumericTextBox)d).NumberFormat = "{0:f" + (int)e.NewValue + "}";
        }
    }
}
