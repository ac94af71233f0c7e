using System.Windows;
using Daldarix.Common.Base.Types;

namespace Daldarix.Presentation.BasicControls.Multi
{
    /// <summary>
    /// A labeled editor of three numbers (x, y, z); its parts come from its template.
    /// </summary>
    public class LabeledFloat3Control : LabeledControl
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(nameof(Value), typeof(Float3), typeof(LabeledFloat3Control), new FrameworkPropertyMetadata(default(Float3), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public Float3 Value
        {
            get { return (Float3)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
    }
}
