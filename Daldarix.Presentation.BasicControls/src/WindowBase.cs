/*
 * Custom-chrome window base. Its look comes from a default style keyed to WindowBase, and its
 * behaviour is wired to named template parts in OnApplyTemplate. The dependency properties are
 * appearance switches for the template to bind to. The title bar drags the window and toggles
 * maximize on a double-click. Pressing it on a maximized window sets a flag, so the next mouse
 * move restores the window under the cursor and keeps dragging. Three thumbs resize from the
 * bottom-right corner, the right edge and the bottom edge, clamping to the Min and Max sizes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using DataFormats = System.Windows.DataFormats;
using FrameworkPropertyMetadata = System.Windows.FrameworkPropertyMetadata;
using PresentationSource = System.Windows.PresentationSource;
using Size = System.Windows.Size;
using UIElement = System.Windows.UIElement;

namespace Daldarix.Presentation.BasicControls
{
    public class WindowBase : Window
    {
        public static readonly DependencyProperty CornerRadiusProperty;

        public static readonly DependencyProperty ShowCloseButtonProperty;
        public static readonly DependencyProperty ShowMinimizeButtonProperty;
        public static readonly DependencyProperty ShowMaximizeButtonProperty;
        public static readonly DependencyProperty ShowApplicationIconProperty;
        public static readonly DependencyProperty ShowTitleBarBorderProperty;
        public static readonly DependencyProperty IsBackgroundMovableProperty;
        public static readonly DependencyProperty TitleBackgroundBrushProperty;

        /// <summary>
        /// Set when the title bar is pressed on a maximized window. It is cleared by the next mouse
        /// move or by releasing the button, so only the first move after the press restores the
        /// window.
        /// </summary>
        private bool _restoreIfMoved;

        /// <summary>
        /// Registers every property with its default: a corner radius of 4, the close button shown,
        /// and the minimize and maximize buttons, icon, title bar border and background dragging
        /// off.
        /// </summary>
        static WindowBase()
        {
            CornerRadiusProperty = DependencyProperty.Register(nameof(CornerRadius),
                typeof(CornerRadius), typeof(WindowBase), new PropertyMetadata(new CornerRadius(4)));

            ShowCloseButtonProperty = DependencyProperty.Register(nameof(ShowCloseButton),
                typeof(bool), typeof(WindowBase), new PropertyMetadata(true));

            ShowMinimizeButtonProperty = DependencyProperty.Register(nameof(ShowMinimizeButton),
                typeof(bool), typeof(WindowBase), new PropertyMetadata(false));

            ShowMaximizeButtonProperty = DependencyProperty.Register(nameof(ShowMaximizeButton),
                typeof(bool), typeof(WindowBase), new PropertyMetadata(false));
            
            ShowApplicationIconProperty = DependencyProperty.Register(nameof(ShowApplicationIcon),
                typeof(bool), typeof(WindowBase), new PropertyMetadata(false));

            ShowTitleBarBorderProperty = DependencyProperty.Register(nameof(ShowTitleBarBorder),
                typeof(bool), typeof(WindowBase), new PropertyMetadata(false));

            IsBackgroundMovableProperty = DependencyProperty.Register(nameof(IsBackgroundMovable),
                typeof(bool), typeof(WindowBase), new PropertyMetadata(false));

            // Any template that binds this shows HotPink until a style or the window sets another
            // brush.
            TitleBackgroundBrushProperty = DependencyProperty.Register(nameof(TitleBackgroundBrush),
                typeof(System.Windows.Media.Brush), typeof(WindowBase),
                new PropertyMetadata(new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.HotPink)));

            // Points the default style key at WindowBase, so the theme style for this type
            // supplies the template with the PART_ elements. Without it, the inherited Window
            // style applies, FindName finds none of the parts and no handlers are attached.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(WindowBase),
                new FrameworkPropertyMetadata(typeof(WindowBase)));
        }

        public CornerRadius CornerRadius
        {
            get => (CornerRadius) GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        public bool ShowCloseButton
        {
            get => (bool) GetValue(ShowCloseButtonProperty);
            set => SetValue(ShowCloseButtonProperty, value);
        }

        public bool ShowMinimizeButton
        {
            get => (bool) GetValue(ShowMinimizeButtonProperty);
            set => SetValue(ShowMinimizeButtonProperty, value);
        }

        public bool ShowApplicationIcon
        {
            get => (bool) GetValue(ShowApplicationIconProperty);
            set => SetValue(ShowApplicationIconProperty, value);
        }

        public bool ShowTitleBarBorder
        {
            get => (bool) GetValue(ShowTitleBarBorderProperty);
            set => SetValue(ShowTitleBarBorderProperty, value);
        }

        public bool ShowMaximizeButton
        {
            get => (bool) GetValue(ShowMaximizeButtonProperty);
            set => SetValue(ShowMaximizeButtonProperty, value);
        }
        
        public bool IsBackgroundMovable
        {
            get => (bool) GetValue(IsBackgroundMovableProperty);
            set => SetValue(IsBackgroundMovableProperty, value);
        }

        public System.Windows.Media.Brush TitleBackgroundBrush
        {
            get => (System.Windows.Media.Brush) GetValue(TitleBackgroundBrushProperty);
            set => SetValue(TitleBackgroundBrushProperty, value);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Every part is looked up by name and is optional, and a missing part just leaves that
            // behaviour out. The title bar, buttons and thumbs are cast directly to their expected
            // types, while the main border is used only if it is a FrameworkElement.
            var titleBar = (UIElement) Template.FindName("PART_TitleBar", this);
            if (titleBar != null)
            {
                titleBar.MouseLeftButtonDown += HandleMouseLeftButtonDownOnTitleBar;
                titleBar.MouseLeftButtonUp += HandleMouseLeftButtonUpOnTitleBar;
                titleBar.MouseMove += HandleMouseMoveOnTitleBar;
            }

            // The main border gets only the press handler; dragging by the background is gated
            // inside it by IsBackgroundMovable.
            if (Template.FindName("PART_MainBorder", this) is FrameworkElement mainBorder)
            {
                mainBorder.MouseLeftButtonDown += HandleMouseLeftButtonDownOnMainBorder;
            }

            var closeButton = (Button) Template.FindName("PART_CloseButton", this);
            if (closeButton != null)
            {
                closeButton.Click += (a, b) => Close();
            }

            var maximize = (Button) Template.FindName("PART_MaximizeButton", this);
            if (maximize != null)
            {
                // Goes through ToggleMaximizedState, so the button does nothing when ResizeMode is
                // NoResize.
                maximize.Click += (a, b) => ToggleMaximizedState();
            }

            var minimize = (Button) Template.FindName("PART_MinimizeButton", this);
            if (minimize != null)
            {
                minimize.Click += (a, b) => { WindowState = WindowState.Minimized; };
            }

            var resizeThumb = (Thumb) Template.FindName("PART_ResizeThumb", this);
            if (resizeThumb != null)
            {
                // The cursor is set on the whole window while the mouse is over a thumb and reset
                // to Arrow when it leaves.
                resizeThumb.MouseEnter += (a, b) => { Cursor = Cursors.SizeNWSE; };
                resizeThumb.MouseLeave += (a, b) => { Cursor = Cursors.Arrow; };
                resizeThumb.DragDelta += DragResizeWindow;
            }

            var resizeRightTHumb = (Thumb) Template.FindName("PART_ResizeThumbRight", this);
            if (resizeRightTHumb != null)
            {
                resizeRightTHumb.MouseEnter += (a, b) => { Cursor = Cursors.SizeWE; };
                resizeRightTHumb.MouseLeave += (a, b) => { Cursor = Cursors.Arrow; };
                resizeRightTHumb.DragDelta += DragResizeWindowRight;
            }

            var resizebottomThumb = (Thumb) Template.FindName("PART_ResizeThumbBottom", this);
            if (resizebottomThumb != null)
            {
                resizebottomThumb.MouseEnter += (a, b) => { Cursor = Cursors.SizeNS; };
                resizebottomThumb.MouseLeave += (a, b) => { Cursor = Cursors.Arrow; };
                resizebottomThumb.DragDelta += DragResizeWindowBottom;
            }
        }

        private void HandleMouseLeftButtonDownOnTitleBar(object sender, MouseButtonEventArgs e)
        {
            // A double-click toggles maximize instead of starting a drag.
            if (e.ClickCount == 2)
            {
                ToggleMaximizedState();
            }
            else
            {
                if (WindowState == WindowState.Maximized)
                {
                    // Marks that the first move after this press should restore the window before
                    // dragging it.
                    _restoreIfMoved = true;
                }

                try
                {
                    // This fails when:
                    // (1) Another drag operation takes the mouse, and this thread is too busy to release it before
                    //     this is called.
                    this.DragMove();
                }
                catch (InvalidOperationException)
                {
                }
            }
        }

        private void HandleMouseLeftButtonDownOnMainBorder(object sender, MouseButtonEventArgs e)
        {
            // Only presses landing on the main border itself, not on a child element, move it, and only
            // when IsBackgroundMovable is set.
            if (IsBackgroundMovable && ReferenceEquals(e.OriginalSource, sender))
            {
                try
                {
                    // This fails when:
                    // (1) Another drag operation takes the mouse, and this thread is too busy to release it before
                    //     this is called.
                    this.DragMove();
                }
                catch (InvalidOperationException)
                {
                }
            }
        }

        private void HandleMouseLeftButtonUpOnTitleBar(object sender, MouseButtonEventArgs e)
        {
            // Releasing without moving cancels the pending restore, so a plain click on a
            // maximized title bar leaves it maximized.
            _restoreIfMoved = false;
        }

        private void HandleMouseMoveOnTitleBar(object sender, MouseEventArgs e)
        {
            if (_restoreIfMoved)
            {
                // Calculate the restored window position such that the relative position of the
                // title bar doesn't change.
                _restoreIfMoved = false;

                var presentationSource = PresentationSource.FromVisual(this);

                if (presentationSource?.CompositionTarget == null)
                {
                    // Calculations below can't be done w/o a composition target. Under normal executation,
                    // there should always be one, but we may get null when running under Windows RDP 8.1
                    // for example.
                    return;
                }

                // PointToScreen gives device pixels, and TransformFromDevice converts them to
                // device-independent units, the units of Left and Top. At 150% scaling, a cursor
                // at screen x 1500 becomes 1000.
                var mousePos = presentationSource.CompositionTarget.TransformFromDevice.Transform(
                    this.PointToScreen(e.MouseDevice.GetPosition(this))
                );

                // Centres the restored width under the cursor and puts the window's top at the
                // cursor. With a restored width of 800 and cursor x 1000, Left becomes 1000 - 400
                // = 600. Both are set before the state switches to Normal.
                Left = mousePos.X - RestoreBounds.Width * 0.5;
                Top = mousePos.Y;
                WindowState = WindowState.Normal;

                try
                {
                    // This fails when:
                    // (1) Another drag operation takes the mouse, and this thread is too busy to release it before
                    //     this is called.
                    this.DragMove();
                }
                catch (InvalidOperationException)
                {
                }
            }
        }

        private void ToggleMaximizedState()
        {
            // A window that cannot be resized is never maximized or restored by a double-click or
            // the maximize button.
            if (ResizeMode == ResizeMode.NoResize)
            {
                return;
            }

            if (WindowState == WindowState.Maximized)
            {
                WindowState = WindowState.Normal;
            }
            else
            {
                WindowState = WindowState.Maximized;
            }
        }

        /// <summary>
        /// Bottom-right corner thumb: applies the drag to both Width and Height, each clamped to
        /// its own min and max. With Width 500, MinWidth 300 and a change of -250, 250 is below
        /// 300, so Width becomes 300.
        /// </summary>
        public void DragResizeWindow(object sender, DragDeltaEventArgs e)
        {
            if (Width + e.HorizontalChange < MinWidth)
            {
                Width = MinWidth;
            }
            else if (Width + e.HorizontalChange > MaxWidth)
            {
                Width = MaxWidth;
            }
            else
            {
                Width += e.HorizontalChange;
            }

            if (Height + e.VerticalChange < MinHeight)
            {
                Height = MinHeight;
            }
            else if (Height + e.VerticalChange > MaxHeight)
            {
                Height = MaxHeight;
            }
            else
            {
                Height += e.VerticalChange;
            }
        }

        /// <summary>
        /// Right-edge thumb: the same clamping as DragResizeWindow, but for Width only.
        /// </summary>
        public void DragResizeWindowRight(object sender, DragDeltaEventArgs e)
        {
            if (Width + e.HorizontalChange < MinWidth)
            {
                Width = MinWidth;
            }
            else if (Width + e.HorizontalChange > MaxWidth)
            {
                Width = MaxWidth;
            }
            else
            {
                Width += e.HorizontalChange;
            }
        }

        /// <summary>
        /// Bottom-edge thumb: Height only, clamped between MinHeight and MaxHeight.
        /// </summary>
        public void DragResizeWindowBottom(object sender, DragDeltaEventArgs e)
        {
            if (Height + e.VerticalChange < MinHeight)
            {
                Height = MinHeight;
            }
            else if (Height + e.VerticalChange > MaxHeight)
            {
                Height = MaxHeight;
            }
            else
            {
                Height += e.VerticalChange;
            }
        }

        /// <summary>
        /// Shows a hidden window or brings a visible one to the front, so callers can use one call
        /// for either case.
        /// </summary>
        public void ShowOrActivateWindow()
        {
            if (!IsVisible)
            {
                Show();
            }
            else
            {
                Activate();
            }
        }
    }
}
