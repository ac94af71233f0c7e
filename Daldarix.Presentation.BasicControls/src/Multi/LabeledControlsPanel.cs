/*
 * Hosts content as a ContentControl whose theme style, chosen by the type key set in the static
 * constructor, can read a label width and alignment from its two dependency properties.
 */
using System.Windows;
using System.Windows.Controls;

namespace Daldarix.Presentation.BasicControls.Multi
{
    public class LabeledControlsPanel : ContentControl
    {
        public static readonly DependencyProperty LabelWidthProperty;
        public static readonly DependencyProperty LabelTextAlignmentProperty;

        static LabeledControlsPanel()
        {
            // NaN leaves the label width unset, WPF's automatic-size value; labels default to
            // right alignment.
            LabelWidthProperty = DependencyProperty.Register(nameof(LabelWidth), typeof(double), typeof(LabeledControlsPanel), new PropertyMetadata(double.NaN));
            LabelTextAlignmentProperty = DependencyProperty.Register(nameof(LabelTextAlignment), typeof(TextAlignment), typeof(LabeledControlsPanel), new PropertyMetadata(TextAlignment.Right));

            // Without this override the base ContentControl style would be used and these
            // properties would have no effect.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LabeledControlsPanel), new FrameworkPropertyMetadata(typeof(LabeledControlsPanel)));
        }

        public double LabelWidth
        {
            get { return (double)GetValue(LabelWidthProperty); }
            set { SetValue(LabelWidthProperty, value); }
        }

        public TextAlignment LabelTextAlignment
        {
            get { return (TextAlignment)GetValue(LabelTextAlignmentProperty); }
            set { SetValue(LabelTextAlignmentProperty, value); }
        }
    }
}
