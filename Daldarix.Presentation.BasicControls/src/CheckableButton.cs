/*
 * A ButtonBase that carries a two-way bindable IsChecked state and raises Checked or Unchecked
 * whenever that state changes. It reuses ToggleButton's routed events, so handlers written for
 * those events also receive these. It also adds a CornerRadius property for its style. A static
 * constructor points the default style lookup at this type.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Daldarix.Presentation.BasicControls
{
    public class CheckableButton : ButtonBase
    {
        /// <summary>
        /// BindsTwoWayByDefault lets a plain binding write IsChecked back to its source without
        /// setting Mode explicitly.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register(
            "IsChecked", typeof(bool), typeof(CheckableButton),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsCheckedChanged));

        /// <summary>
        /// AddOwner shares ToggleButton's routed event identity instead of registering new events,
        /// so both controls raise the same Checked and Unchecked events.
        /// </summary>
        public static readonly RoutedEvent CheckedEvent = ToggleButton.CheckedEvent.AddOwner(typeof(CheckableButton));
        public static readonly RoutedEvent UncheckedEvent = ToggleButton.UncheckedEvent.AddOwner(typeof(CheckableButton));

        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register(nameof(CornerRadius), typeof(CornerRadius), typeof(CheckableButton));

        static CheckableButton()
        {
            // Makes WPF look up a theme style keyed by CheckableButton rather than the ButtonBase
            // default.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CheckableButton),
                                                     new FrameworkPropertyMetadata(typeof(CheckableButton)));
        }

        public bool IsChecked
        {
            get => (bool)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }

        public event RoutedEventHandler Checked
        {
            add => AddHandler(CheckedEvent, value);
            remove => RemoveHandler(CheckedEvent, value);
        }

        public event RoutedEventHandler Unchecked
        {
            add => AddHandler(UncheckedEvent, value);
            remove => RemoveHandler(UncheckedEvent, value);
        }

        /// <summary>
        /// Runs only on an actual value change. It reads the already-updated IsChecked, so true
        /// raises Checked and false raises Unchecked, and both bubble from the control.
        /// </summary>
        private static void OnIsCheckedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as CheckableButton;
            if (control != null)
            {
                if (control.IsChecked)
                {
                    control.RaiseEvent(new RoutedEventArgs(CheckedEvent));
                }
                else
                {
                    control.RaiseEvent(new RoutedEventArgs(UncheckedEvent));
                }
            }
        }

        public CornerRadius CornerRadius
        {
            get => (CornerRadius)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }
    }
}
