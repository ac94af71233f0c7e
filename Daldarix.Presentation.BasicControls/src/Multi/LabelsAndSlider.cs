/*
 * A WPF Slider with two extra string dependency properties, LeftLabel and RightLabel, for the
 * control's template to show at its ends. Value, range and ticks all still come from Slider.
 */
using System.Windows;
using System.Windows.Controls;

namespace Daldarix.Presentation.BasicControls.Multi
{
    /// <summary>
    /// Slider with a caption at each end, e.g. "Low" and "High".
    /// </summary>
    public class LabelsAndSlider : Slider
    {
        /// <summary>
        /// Both labels default to an empty string, so a label left unset shows no text instead of
        /// null.
        /// </summary>
        public static readonly DependencyProperty LeftLabelProperty =
            DependencyProperty.Register("LeftLabel", typeof(string), typeof(LabelsAndSlider), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty RightLabelProperty =
            DependencyProperty.Register("RightLabel", typeof(string), typeof(LabelsAndSlider), new PropertyMetadata(string.Empty));

        public string LeftLabel
        {
            get { return (string)GetValue(LeftLabelProperty); }
            set { SetValue(LeftLabelProperty, value); }
        }

        public string RightLabel
        {
            get { return (string)GetValue(RightLabelProperty); }
            set { SetValue(RightLabelProperty, value); }
        }
    }
}
