/*
 * A labeled control that holds one colour as a dependency property for its template.
 */
using System.Windows;
using Daldarix.Common.Base.Types;

namespace Daldarix.Presentation.BasicControls.Multi
{
    /// <summary>
    /// A labeled colour button; its parts come from its template.
    /// </summary>
    public class LabeledColorButton : LabeledControl
    {
        /// <summary>
        /// Binds two-way by default, so a colour picked through the template reaches the bound
        /// source. It starts at default(Color3F).
        /// </summary>
        public static readonly DependencyProperty ColorProperty =
            DependencyProperty.Register(nameof(Color), typeof(Color3F), typeof(LabeledColorButton), new FrameworkPropertyMetadata(default(Color3F), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public Color3F Color
        {
            get { return (Color3F)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }
    }
}
