/*
 * A templated control that resizes another element when the user drags a Thumb named ResizeThumb
 * in its template. Assigning CollapsableControl caches that element's parent in
 * _collapsableParent. Each drag delta from the thumb then grows or shrinks the control's Width
 * when Orientation is Horizontal, or its Height for any other orientation. The new size is bounded
 * by the cached parent's actual size and by the control's minimum. CollapsableControl must be set
 * while it already has a FrameworkElement parent; otherwise the cache stays null and drags do
 * nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Daldarix.Presentation.BasicControls
{
    public class CollapsingSplitter : Control
    {
        /// <summary>
        /// This field belongs to each splitter. It holds the parent of the
        /// CollapsableControl most recently assigned on this instance.
        /// </summary>
        private FrameworkElement _collapsableParent;

        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(nameof(Orientation),
            typeof(Orientation), typeof(CollapsingSplitter), new PropertyMetadata(Orientation.Vertical));

        /// <summary>
        /// The commands and flags registered from here through IsForCompass are only stored; no
        /// code in this class reads them.
        /// </summary>
        public static readonly DependencyProperty ExpandContentCommandProperty = DependencyProperty.Register(
            nameof(ExpandContentCommand),
            typeof(ICommand), typeof(CollapsingSplitter), new PropertyMetadata(null));

        public static readonly DependencyProperty CollapseContentCommandProperty = DependencyProperty.Register(
            nameof(CollapseContentCommand),
            typeof(ICommand), typeof(CollapsingSplitter), new PropertyMetadata(null));

        public static readonly DependencyProperty IsCollapsableContentVisibleProperty = DependencyProperty.Register(
            nameof(IsCollapsableContentVisible),
            typeof(bool), typeof(CollapsingSplitter), new PropertyMetadata(false));

        public static readonly DependencyProperty IsCollapsedProperty = DependencyProperty.Register(nameof(IsCollapsed),
            typeof(bool), typeof(CollapsingSplitter), new PropertyMetadata(false));

        public static readonly DependencyProperty IsForCompassProperty = DependencyProperty.Register(nameof(IsForCompass),
            typeof(bool), typeof(CollapsingSplitter), new PropertyMetadata(false));

        public static readonly DependencyProperty CollapsableControlProperty = DependencyProperty.Register(nameof(CollapsableControl),
            typeof(FrameworkElement), typeof(CollapsingSplitter), new PropertyMetadata(null, CollapsableControlChanged));

        /// <summary>
        /// Runs on each change of CollapsableControl and captures the parent at that moment, so a
        /// later reparenting is not seen. Assigning null skips the update and keeps the previous
        /// parent. An element whose Parent is missing or is not a FrameworkElement sets the cache
        /// to null.
        /// </summary>
        private static void CollapsableControlChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is FrameworkElement collapsableControl)
            {
                ((CollapsingSplitter)d)._collapsableParent = collapsableControl.Parent as FrameworkElement;
            }
        }

        /// <summary>
        /// Points the default style key at this type, so the template comes from a style keyed on
        /// CollapsingSplitter rather than on Control.
        /// </summary>
        static CollapsingSplitter()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CollapsingSplitter),
                new FrameworkPropertyMetadata(typeof(CollapsingSplitter)));
        }

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        public ICommand ExpandContentCommand
        {
            get { return (ICommand)GetValue(ExpandContentCommandProperty); }
            set { SetValue(ExpandContentCommandProperty, value); }
        }

        public ICommand CollapseContentCommand
        {
            get { return (ICommand)GetValue(CollapseContentCommandProperty); }
            set { SetValue(CollapseContentCommandProperty, value); }
        }

        public bool IsCollapsableContentVisible
        {
            get { return (bool)GetValue(IsCollapsableContentVisibleProperty); }
            set { SetValue(IsCollapsableContentVisibleProperty, value); }
        }

        public bool IsCollapsed
        {
            get { return (bool)GetValue(IsCollapsedProperty); }
            set { SetValue(IsCollapsedProperty, value); }
        }

        public bool IsForCompass
        {
            get { return (bool)GetValue(IsForCompassProperty); }
            set { SetValue(IsForCompassProperty, value); }
        }

        public FrameworkElement CollapsableControl
        {
            get { return (FrameworkElement)GetValue(CollapsableControlProperty); }
            set { SetValue(CollapsableControlProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Without a Thumb named ResizeThumb in the template, the drag handler is never
            // attached and the splitter cannot resize anything.
            if (Template.FindName("ResizeThumb", this) is Thumb resizeThumb)
            {
                resizeThumb.DragDelta += ResizeThumbDragDelta;
            }
        }

        private void ResizeThumbDragDelta(object sender, DragDeltaEventArgs e)
        {
            // A null cache means no usable parent was found when CollapsableControl was set, so
            // the drag is ignored.
            if (_collapsableParent == null)
                return;

            if (Orientation == Orientation.Horizontal)
            {
                // Needs an explicit Width, because an unset (NaN) Width stays NaN through this sum
                // and the clamps. Max is applied after Min, so MinWidth wins when the parent is
                // narrower. Example: Width 200, change +50, parent 220 and MinWidth 100 give
                // min(250, 220) = 220, then max(220, 100) = 220.
                var newWidth = CollapsableControl.Width + e.HorizontalChange;
                newWidth = Math.Max(Math.Min(newWidth, _collapsableParent.ActualWidth), CollapsableControl.MinWidth);
                CollapsableControl.Width = newWidth;
            }
            else
            {
                // The same clamp applies on the vertical axis: the height stays between MinHeight
                // and the parent's ActualHeight, and MinHeight takes precedence.
                var newHeight = CollapsableControl.Height + e.VerticalChange;
                newHeight = Math.Max(Math.Min(newHeight, _collapsableParent.ActualHeight), CollapsableControl.MinHeight);
                CollapsableControl.Height = newHeight;
            }
        }
    }
}
