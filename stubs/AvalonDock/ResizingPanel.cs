// Stand-in for AvalonDock 1.x (not served): a panel laying its panes side by side; here a plain stack panel (no splitters). The sizes asked of a pane are kept, not applied.
using System.Windows;
using System.Windows.Controls;

namespace AvalonDock
{
    public class ResizingPanel : StackPanel
    {
        public static readonly DependencyProperty ResizeWidthProperty =
            DependencyProperty.RegisterAttached("ResizeWidth", typeof(GridLength), typeof(ResizingPanel), new PropertyMetadata(new GridLength(1.0, GridUnitType.Star)));

        public static readonly DependencyProperty ResizeHeightProperty =
            DependencyProperty.RegisterAttached("ResizeHeight", typeof(GridLength), typeof(ResizingPanel), new PropertyMetadata(new GridLength(1.0, GridUnitType.Star)));

        public static void SetResizeHeight(DependencyObject element, GridLength value)
        {
            element.SetValue(ResizeHeightProperty, value);
        }
    }
}
