using System.Windows;
using Daldarix.Common.Base.Types;

namespace Daldarix.Presentation.BasicControls.Multi
{
    /// <summary>
    /// A labeled editor of two numbers (x, y); its parts come from its template.
    /// </summary>
    public class LabeledFloat2Control : LabeledControl
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(nameof(Value), typeof(Float2), typeof(LabeledFloat2Control), new FrameworkPropertyMetadata(default(Float2), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public Float2 Value
        {
            get { return (Float2)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
    }
}
