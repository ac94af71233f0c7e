/*
 * Extends ContentControl with two dependency properties, ToolBar and PreviewBar, both typed object
 * and null by default. The CLR properties only forward to GetValue and SetValue, so styles,
 * templates and bindings can set them like any other dependency property.
 */
using System.Windows;
using System.Windows.Controls;

namespace Daldarix.UI.Palette
{
    /// <summary>
    /// Content of a palette with a tool bar and a preview bar above it.
    /// </summary>
    public class PaletteView : ContentControl
    {
        public static readonly DependencyProperty ToolBarProperty =
            DependencyProperty.Register(nameof(ToolBar), typeof(object), typeof(PaletteView), new PropertyMetadata(null));

        public static readonly DependencyProperty PreviewBarProperty =
            DependencyProperty.Register(nameof(PreviewBar), typeof(object), typeof(PaletteView), new PropertyMetadata(null));

        public object ToolBar
        {
            get { return GetValue(ToolBarProperty); }
            set { SetValue(ToolBarProperty, value); }
        }

        public object PreviewBar
        {
            get { return GetValue(PreviewBarProperty); }
            set { SetValue(PreviewBarProperty, value); }
        }
    }
}
