/*
 * WPF converter turning an animation's indent level into a left margin of 16 units per level
 * beyond the first; converting back yields null.
 */
using Daldarix.Common.DataModel.DataModels.Interfaces;
using System;
using System.Globalization;
using System.Windows.Data;

namespace Daldarix.Common.Animation.AnimationApplicationLayer.ViewModels
{
    public class AnimationIndentToMarginConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Indent 3 gives (3 - 1) × 16 = 32.
            return new System.Windows.Thickness(((uint)value - 1u) * 16u, 0, 0, 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
