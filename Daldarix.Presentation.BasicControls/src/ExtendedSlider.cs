using System.Windows.Controls;

namespace Daldarix.Presentation.BasicControls
{
    /// <summary>
    /// A slider with the number box's settings; TextEnum says how its value reads as text.
    /// </summary>
    public class ExtendedSlider : Slider
    {
        /// <summary>
        /// The step of the arrow keys (SmallChange).
        /// </summary>
        public double IncrementalSliderIncrement
        {
            get { return SmallChange; }
            set { SmallChange = value; }
        }

        /// <summary>
        /// Digits after the decimal point of the value's tool tip (AutoToolTipPrecision).
        /// </summary>
        public int DecimalPrecision
        {
            get { return AutoToolTipPrecision; }
            set { AutoToolTipPrecision = value; }
        }

        public ExtendedSliderTextEnum TextEnum { get; set; }

        public bool Logarithmic { get; set; }

        public bool IncrementalSliderUpdatesValue { get; set; } = true;

        public bool IncrementalSliderResetsOnMouseUp { get; set; } = true;
    }
}
