using System.Windows;

namespace Daldarix.Presentation.BasicControls.Multi
{
    /// <summary>
    /// A labeled number box with a spinner; its parts come from its template.
    /// </summary>
    public class LabeledTextAndSpinner : LabeledControl
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(nameof(Value), typeof(double), typeof(LabeledTextAndSpinner), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
    }
}
