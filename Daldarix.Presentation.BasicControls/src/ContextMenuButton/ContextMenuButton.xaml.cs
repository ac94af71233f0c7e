/*
 * A user control that puts the context menu from MenuContent on its inner "Win" element, gives
 * that menu MenuDataContext as its data context, and opens it on a left press by raising a
 * synthesized right-button mouse-up on Win. A right press is marked handled at Win, so it goes no
 * further up the tree. Command and CommandParameter are plain dependency properties with no logic
 * in this class.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Daldarix.Presentation.BasicControls.ContextMenuButton
{
    public partial class ContextMenuButton : UserControl
    {
        /// <summary>
        /// Both menu properties share OnMenuChanged, so the menu is re-attached and its data
        /// context reapplied whichever of the two is set, in either order.
        /// </summary>
        public static readonly DependencyProperty MenuContentProperty =
            DependencyProperty.Register(nameof(MenuContent), typeof(ContextMenu), typeof(ContextMenuButton), new PropertyMetadata(null, OnMenuChanged));

        public static readonly DependencyProperty MenuDataContextProperty =
            DependencyProperty.Register(nameof(MenuDataContext), typeof(object), typeof(ContextMenuButton), new PropertyMetadata(null, OnMenuChanged));

        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register(nameof(Command), typeof(ICommand), typeof(ContextMenuButton));

        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register(nameof(CommandParameter), typeof(object), typeof(ContextMenuButton));

        /// <summary>
        /// The command of a button styled as a plain action button.
        /// </summary>
        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        /// <summary>
        /// The menu the button opens.
        /// </summary>
        public ContextMenu MenuContent
        {
            get { return (ContextMenu)GetValue(MenuContentProperty); }
            set { SetValue(MenuContentProperty, value); }
        }

        /// <summary>
        /// The data context of the menu's items.
        /// </summary>
        public object MenuDataContext
        {
            get { return GetValue(MenuDataContextProperty); }
            set { SetValue(MenuDataContextProperty, value); }
        }

        private static void OnMenuChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var button = (ContextMenuButton)d;
            var menu = button.MenuContent;
            if (menu != null)
            {
                // A ContextMenu opens in its own popup and does not take the button's data context
                // from the visual tree, so it is assigned here.
                menu.DataContext = button.MenuDataContext;
            }
            // A null MenuContent clears Win's context menu.
            button.Win.ContextMenu = menu;
        }

        public ContextMenuButton()
        {
            InitializeComponent();
        }

        private void Button_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        private void Button_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            // Marked handled so the left press does not act further up the tree.
            e.Handled = true;
            // A right-button mouse-up routed from Win and fed through the input manager, the same
            // input a right-click produces, so Win's context menu opens from a left press.
            var newEvent = new MouseButtonEventArgs(Mouse.PrimaryDevice, Environment.TickCount, MouseButton.Right)
            {
                RoutedEvent = Mouse.MouseUpEvent,
                Source = Win
            };
            InputManager.Current.ProcessInput(newEvent);
        }
    }
}
