/*
 * Provides a Window with its own chrome, wired up from named template parts: a title bar thumb,
 * close, minimize and maximize buttons, a resize thumb and a top border that can be highlighted.
 * The dependency properties hold the chrome settings. HideWindowOnClose turns both the close
 * button and any Close call into Hide, and CanResize gates maximize toggling. The window is kept
 * out of the taskbar, and IsTransparent can switch it to an opaque, square-cornered window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using Brush = System.Windows.Media.Brush;
using SolidColorBrush = System.Windows.Media.SolidColorBrush;

namespace Daldarix.Presentation.BasicControls
{
    public class ToolWindow : Window
    {
        /// <summary>
        /// Only checked by ToggleMaximizedState, so it blocks maximize toggling. Resizing through
        /// the resize thumb does not consult it.
        /// </summary>
        public static readonly DependencyProperty CanResizeProperty = DependencyProperty.Register("CanResize",
                                                                                                   typeof (bool),
                                                                                                   typeof (ToolWindow),
                                                                                                   new PropertyMetadata(
                                                                                                       false));

        /// <summary>
        /// Defaults to 5, and is set to 0 when IsTransparent is switched off.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register("CornerRadius", typeof (CornerRadius), typeof (ToolWindow),
                                        new PropertyMetadata(new CornerRadius(5)));

        public static readonly DependencyProperty ShowCloseButtonProperty =
            DependencyProperty.Register("ShowCloseButton", typeof (bool), typeof (ToolWindow),
                                        new PropertyMetadata(true));

        public static readonly DependencyProperty ShowMinimizeButtonProperty =
            DependencyProperty.Register("ShowMinimizeButton", typeof (bool), typeof (ToolWindow),
                                        new PropertyMetadata(false));

        public static readonly DependencyProperty ShowMaximizeButtonProperty =
            DependencyProperty.Register("ShowMaximizeButton", typeof (bool), typeof (ToolWindow),
                                        new PropertyMetadata(false));

        /// <summary>
        /// When true, the close button hides the window and the Closing handler cancels every close
        /// in favour of Hide, so the window object can be shown again.
        /// </summary>
        public static readonly DependencyProperty HideWindowOnCloseProperty =
            DependencyProperty.Register("HideWindowOnClose", typeof (bool), typeof (ToolWindow),
                                        new PropertyMetadata(false));

        /// <summary>
        /// Read by the background mouse handler added in the constructor.
        /// </summary>
        public static readonly DependencyProperty CanMoveByDraggingBackgroundProperty =
            DependencyProperty.Register("CanMoveByDraggingBackground", typeof (bool), typeof (ToolWindow),
                                        new PropertyMetadata(false));

        static ToolWindow()
        {
            //DefaultStyleKeyProperty : This property allows a look-less control to find its default Style. 
            //Set this property at the control type to a type other than the actual type of the instantiated object. 
            //The control type must still derive correctly from the indicated default style type. 

            //Typically, the value that is set to this is type.OverrideMetadata(type,new FrameworkPropertyMetadata(type))
            //as in this example.
            DefaultStyleKeyProperty.OverrideMetadata(typeof (ToolWindow),
                                                     new FrameworkPropertyMetadata(typeof (ToolWindow)));
        }

        public ToolWindow()
        {
            ShowInTaskbar = false;
            // Lets a left press anywhere on the window drag it when CanMoveByDraggingBackground is
            // true. Presses already handled by the title bar handler in OnApplyTemplate do not
            // reach this handler.
            MouseLeftButtonDown += (sender, e) =>
                                       {
                                           if (CanMoveByDraggingBackground)
                                           {
                                               DragMove();
                                               e.Handled = true;
                                           }
                                       };
        }

        public bool CanResize
        {
            get { return (bool) GetValue(CanResizeProperty); }
            set { SetValue(CanResizeProperty, value); }
        }

        public CornerRadius CornerRadius
        {
            get { return (CornerRadius) GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        public bool ShowCloseButton
        {
            get { return (bool) GetValue(ShowCloseButtonProperty); }
            set { SetValue(ShowCloseButtonProperty, value); }
        }

        public bool ShowMinimizeButton
        {
            get { return (bool) GetValue(ShowMinimizeButtonProperty); }
            set { SetValue(ShowMinimizeButtonProperty, value); }
        }

        public bool ShowMaximizeButton
        {
            get { return (bool) GetValue(ShowMaximizeButtonProperty); }
            set { SetValue(ShowMaximizeButtonProperty, value); }
        }

        public bool HideWindowOnClose
        {
            get { return (bool) GetValue(HideWindowOnCloseProperty); }
            set { SetValue(HideWindowOnCloseProperty, value); }
        }

        public bool CanMoveByDraggingBackground
        {
            get { return (bool) GetValue(CanMoveByDraggingBackgroundProperty); }
            set { SetValue(CanMoveByDraggingBackgroundProperty, value); }
        }

        /// <summary>
        /// Starts true. The setter never turns AllowsTransparency on; it only reverses the
        /// transparent look.
        /// </summary>
        private bool isTransparent = true;

        public bool IsTransparent
        {
            get { return isTransparent; }
            set
            {
                if (isTransparent == value)
                {
                    return;
                }

                isTransparent = value;

                if (isTransparent)
                {
                    // Switching back to true only records the flag and leaves the opaque settings
                    // in place.
                    return;
                }

                // WPF throws if AllowsTransparency is changed after the window has been shown, so
                // switching to opaque has to happen before Show.
                AllowsTransparency = false;
                CornerRadius = new CornerRadius(0);
                Opacity = 1;
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // These lookups use direct casts: a part that is missing gives null and is skipped,
            // but a part with the right name and the wrong type throws.
            var title = (Thumb) Template.FindName("PART_TitleBar", this);
            if (title != null)
            {
                title.MouseLeftButtonDown += ((sender, args) =>
                                                  {
                                                      // A double-click toggles maximize (only when
                                                      // CanResize is true); a single press starts a window
                                                      // drag.
                                                      if (args.ClickCount == 2)
                                                      {
                                                          ToggleMaximizedState();
                                                          args.Handled = true;
                                                          return;
                                                      }

                                                      DragMove();
                                                      args.Handled = true;
                                                  });
            }

            var close = (Button)Template.FindName("PART_CloseButton", this);
            if (close != null)
            {
                close.Click += (a, b) =>
                               {
                                   if (HideWindowOnClose)
                                   {
                                       Hide();
                                   }
                                   else
                                   {
                                       Close();
                                   }
                               };
            }

            //override CancelEvent incase autoclose, etc calls close on window
            Closing += (sender, e) =>
                           {
                               // Cancelling and hiding keeps the window object alive for a later
                               // Show.
                               if (HideWindowOnClose)
                               {
                                   e.Cancel = true;
                                   Hide();
                               }
                           };

            var max = (Button) Template.FindName("PART_MaximizeButton", this);
            if (max != null)
            {
                max.Click += ((a, b) => ToggleMaximizedState());
            }

            var min = (Button) Template.FindName("PART_MinimizeButton", this);
            if (min != null)
            {
                min.Click += ((a, b) => WindowState = WindowState.Minimized);
            }

            var thumb = (Thumb) Template.FindName("PART_ResizeThumb", this);
            if (thumb != null)
            {
                // Each drag delta grows or shrinks the window from its current size, clamped by
                // Min/MaxWidth and Min/MaxHeight.
                thumb.DragDelta += DragResizeWindow;
            }

            // Forces full opacity in case the template or style set a lower one while the window
            // is opaque.
            if (!IsTransparent)
            {
                Opacity = 1;
            }
        }

        private void ToggleMaximizedState()
        {
            // Without CanResize, the title bar double-click and the maximize button do nothing.
            if (!CanResize)
            {
                return;
            }

            if (WindowState == WindowState.Maximized)
            {
                WindowState = WindowState.Normal;
                return;
            }

            WindowState = WindowState.Maximized;
        }

        /// <summary>
        /// Applies the thumb movement to the size, clamped per axis. For example, with Width 300
        /// and MinWidth 200, a change of -150 gives 150, which is below the minimum, so Width
        /// becomes 200.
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
        /// Plays the template's "HighlightStoryboard" on the top border. A frozen brush cannot be
        /// animated, so it is first replaced with an unfrozen SolidColorBrush of the same colour.
        /// </summary>
        public void StartHighlight()
        {
            var top = (Border) Template.FindName("PART_TopBorder", this);

            // Runs only while the brush is still frozen. Once it has been replaced by this method,
            // later calls do nothing.
            if (top != null && top.Background.IsFrozen)
            {
                top.Background = new SolidColorBrush(((SolidColorBrush) top.Background).Color);
                Storyboard highlight = (Storyboard) Template.Resources["HighlightStoryboard"];
                highlight.Begin(top);
            }
        }
    }
}
