using System.Windows;
using System.Windows.Controls;

namespace Daldarix.Presentation.BasicControls.Multi
{
    /// <summary>
    /// Slider part of the labeled range controls; its look comes from its style.
    /// </summary>
    public class RangeSlider : Control
    {
        static RangeSlider()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RangeSlider), new FrameworkPropertyMetadata(typeof(RangeSlider)));
        }
    }
}
