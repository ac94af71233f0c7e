/*
 * Attached properties that let any FrameworkElement be dragged with the left mouse button. Setting
 * IsDragMovable to true hooks three mouse handlers. Button down starts a drag, records the pointer
 * position relative to the window and captures the mouse. Each move adds the pointer delta to the
 * element's TranslateTransform, and button up ends the drag. IsDragMoving and LastMousePosition
 * hold the per-element drag state between these events.
 */
using System.Windows;
using System.Windows.Input;

namespace Daldarix.Presentation.BasicControls
{
    public class DragExtensions
    {
        public static readonly DependencyProperty IsDragMovingProperty =
            DependencyProperty.RegisterAttached("IsDragMoving", typeof(bool), typeof(DragExtensions));

        public static readonly DependencyProperty LastMousePositionProperty =
            DependencyProperty.RegisterAttached("LastMousePosition", typeof(Point), typeof(DragExtensions));
        public static readonly DependencyProperty IsDragMovableProperty =
            DependencyProperty.RegisterAttached("IsDragMovable", typeof(bool), typeof(DragExtensions),
                new FrameworkPropertyMetadata(IsDragMovableChanged));

        public static void SetIsDragMoving(FrameworkElement element, bool value)
        {
            element.SetValue(IsDragMovingProperty, value);
        }
        public static bool GetIsDragMoving(FrameworkElement element)
        {
            return (bool)element.GetValue(IsDragMovingProperty);
        }

        public static void SetLastMousePosition(FrameworkElement element, Point value)
        {
            element.SetValue(LastMousePositionProperty, value);
        }
        public static Point GetLastMousePosition(FrameworkElement element)
        {
            return (Point)element.GetValue(LastMousePositionProperty);
        }

        public static void SetIsDragMovable(FrameworkElement element, bool value)
        {
            element.SetValue(IsDragMovableProperty, value);
        }
        public static bool GetIsDragMovable(FrameworkElement element)
        {
            return (bool)element.GetValue(IsDragMovableProperty);
        }

        /// <summary>
        /// Runs only when the value actually changes, so setting true twice does not attach the
        /// handlers twice; setting false removes all three.
        /// </summary>
        private static void IsDragMovableChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is FrameworkElement element)) return;

            if ((bool)e.NewValue)
            {
                element.MouseLeftButtonDown += ElementPreviewMouseLeftButtonDown;
                element.PreviewMouseMove += ElementPreviewMouseMove;
                element.MouseLeftButtonUp += ElementMouseLeftButtonUp;
            }
            else
            {
                element.MouseLeftButtonDown -= ElementPreviewMouseLeftButtonDown;
                element.PreviewMouseMove -= ElementPreviewMouseMove;
                element.MouseLeftButtonUp -= ElementMouseLeftButtonUp;
            }
        }

        private static void ElementPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var element = (FrameworkElement)sender;

            // Check if the left mouse button is pressed.
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }
            else
            {
                SetIsDragMoving(element, true);
                SetLastMousePosition(element, e.GetPosition(Window.GetWindow(element)));
                // Capture keeps move and button-up events coming to this element even when the
                // pointer leaves its bounds during a fast drag.
                element.CaptureMouse();
                e.Handled = true;
            }
        }

        private static void ElementPreviewMouseMove(object sender, MouseEventArgs e)
        {
            var element = (FrameworkElement)sender;
            if (!GetIsDragMoving(element))
            {
                return;
            }

            // Positions are measured relative to the window, so the delta is in window
            // coordinates. Example: last (100, 50) and current (110, 45) move the element by +10
            // in X and -5 in Y.
            var lastMousePosition = GetLastMousePosition(element);
            var currentMousePosition = e.GetPosition(Window.GetWindow(element));

            var deltaX = currentMousePosition.X - lastMousePosition.X;
            var deltaY = currentMousePosition.Y - lastMousePosition.Y;

            var transform = element.RenderTransform as System.Windows.Media.TranslateTransform;
            // Any RenderTransform that is not a TranslateTransform, such as a scale or a group, is
            // replaced by a new translation starting at zero.
            if (transform == null)
            {
                transform = new System.Windows.Media.TranslateTransform();
            }

            transform.X += deltaX;
            transform.Y += deltaY;

            // RenderTransform does not affect layout, so the element moves visually while its
            // layout slot and its siblings stay put.
            element.RenderTransform = transform;

            // Storing the new position makes the next move measure only the step since this one,
            // so the deltas add up to the total drag.
            SetLastMousePosition(element, e.GetPosition(Window.GetWindow(element)));
        }
        private static void ElementMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var element = (FrameworkElement)sender;
            // Ignores a button-up that did not end a drag started here.
            if (!GetIsDragMoving(element)) return;

            SetIsDragMoving(element, false);
            element.ReleaseMouseCapture();
            e.Handled = true;
        }
    }
}
