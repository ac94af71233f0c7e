/*
 * Draws a keyframe marker and carries two flags, `IsGhost` and `IsLocked`, both false by default,
 * for bindings and templates to read; the code only loads the XAML and stores these values.
 */
using System.Windows;
using System.Windows.Controls;

namespace Daldarix.Common.Animation.AnimationUi
{
    public partial class ElementKeyFrame : UserControl
    {
        public static readonly DependencyProperty IsGhostProperty =
            DependencyProperty.Register("IsGhost",
                                        typeof (bool),
                                        typeof (ElementKeyFrame),
                                        new PropertyMetadata(false));

        /// <summary>
        /// This is a separate registration from `HorizontalDragPanel`'s attached `IsLocked`, so
        /// setting one does not lock dragging in the other.
        /// </summary>
        public static readonly DependencyProperty IsLockedProperty =
            DependencyProperty.Register("IsLocked",
                                        typeof (bool),
                                        typeof (ElementKeyFrame),
                                        new PropertyMetadata(false));
        
        public ElementKeyFrame()
        {
            InitializeComponent();
        }

        public bool IsGhost
        {
            get => (bool) GetValue(IsGhostProperty);
            set => SetValue(IsGhostProperty, value);
        }

        public bool IsLocked
        {
            get => (bool) GetValue(IsLockedProperty);
            set => SetValue(IsLockedProperty, value);
        }
    }
}
