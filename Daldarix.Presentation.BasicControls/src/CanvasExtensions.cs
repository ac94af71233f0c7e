/*
 * Lets any FrameworkElement inside a Canvas be dragged with the left mouse button through attached
 * properties. Setting IsDragMovable subscribes or unsubscribes three mouse handlers. A press
 * records the pointer position and captures the mouse. Each move shifts the element's Canvas
 * offsets by the pointer delta, optionally clamped to the Canvas size. Release ends the drag.
 * IsDragMoving and LastMousePosition hold the per-element drag state between those handlers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Daldarix.Presentation.BasicControls.Helpers;

namespace Daldarix.Presentation.BasicControls
{
    public class CanvasExtensions
    {
        /// <summary>
        /// Per-element drag flag: set by the button-down handler, cleared by the button-up handler,
        /// and checked by the move handler, which ignores moves while it is false.
        /// </summary>
        public static readonly DependencyProperty IsDragMovingProperty =
            DependencyProperty.RegisterAttached("IsDragMoving", typeof(bool), typeof(CanvasExtensions));

        /// <summary>
        /// Pointer position relative to the containing window at the previous press or move; each
        /// move computes its delta from it.
        /// </summary>
        public static readonly DependencyProperty LastMousePositionProperty =
            DependencyProperty.RegisterAttached("LastMousePosition", typeof(Point), typeof(CanvasExtensions));

        /// <summary>
        /// When true and a parent Canvas is found, new offsets are clamped so the element stays
        /// within the Canvas's actual size; defaults to false.
        /// </summary>
        public static readonly DependencyProperty RespectCanvasBoundsProperty =
            DependencyProperty.RegisterAttached("RespectCanvasBounds", typeof(bool), typeof(CanvasExtensions));

        /// <summary>
        /// The change callback is the only place the mouse handlers are wired, so dragging works
        /// only after this is set to true on a FrameworkElement.
        /// </summary>
        public static readonly DependencyProperty IsDragMovableProperty =
            DependencyProperty.RegisterAttached("IsDragMovable", typeof(bool), typeof(CanvasExtensions), new FrameworkPropertyMetadata(IsDragMovableChanged));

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

        public static void SetRespectCanvasBounds(FrameworkElement element, bool value)
        {
            element.SetValue(RespectCanvasBoundsProperty, value);
        }

        public static bool GetRespectCanvasBounds(FrameworkElement element)
        {
            return (bool)element.GetValue(RespectCanvasBoundsProperty);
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
        /// WPF calls this only when the value actually changes, so setting true twice does not
        /// subscribe the handlers twice; non-FrameworkElement targets are ignored.
        /// </summary>
        private static void IsDragMovableChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is FrameworkElement element))
            {
                return;
            }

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

        /// <summary>
        /// Starts a drag: marks the element as moving, stores the window-relative pointer and
        /// captures the mouse so moves keep arriving after the pointer leaves the element; Handled
        /// stops the press from bubbling further.
        /// </summary>
        private static void ElementPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement element = (FrameworkElement)sender;
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                SetIsDragMoving(element, true);
                SetLastMousePosition(element, e.GetPosition(Window.GetWindow(element)));
                element.CaptureMouse();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Moves the element by the pointer delta since the last event, measured in window
        /// coordinates so the element's own movement does not affect the delta.
        /// </summary>
        private static void ElementPreviewMouseMove(object sender, MouseEventArgs e)
        {
            FrameworkElement element = (FrameworkElement)sender;
            if (!GetIsDragMoving(element))
            {
                return;
            }

            Point lastPosition = GetLastMousePosition(element);
            Point currentPosition = e.GetPosition(Window.GetWindow(element));
            Point delta = new Point(currentPosition.X - lastPosition.X,
                currentPosition.Y - lastPosition.Y);
            var canvas = element.FindParent<Canvas>();
            var respectCanvasBounds = GetRespectCanvasBounds(element);

            // Unset Canvas offsets read as NaN, which is how the code picks the edge to adjust:
            // Left wins over Right, and Bottom wins over Top.
            double left = Canvas.GetLeft(element);
            double right = Canvas.GetRight(element);
            double top = Canvas.GetTop(element);
            double bottom = Canvas.GetBottom(element);

            if (!double.IsNaN(left))
            {
                double newLeft = left + delta.X;
                if (respectCanvasBounds && canvas != null)
                {
                    // Example: Left 140, delta 20, canvas 200 wide, element 50 wide gives 160,
                    // clamped to 150. If the element is wider than the canvas, the upper bound is
                    // negative and Math.Min returns it.
                    newLeft = Math.Min(Math.Max(newLeft, 0), canvas.ActualWidth - element.ActualWidth);
                }
                Canvas.SetLeft(element, newLeft);
            }
            else if (!double.IsNaN(right))
            {
                // Right is measured from the canvas's right edge, so moving the pointer right
                // (positive delta) decreases it.
                double newRight = right - delta.X;
                if (respectCanvasBounds && canvas != null)
                {
                    newRight = Math.Min(Math.Max(newRight, 0), canvas.ActualWidth - element.ActualWidth);
                }
                Canvas.SetRight(element, newRight);
            }

            if (!double.IsNaN(bottom))
            {
                // Bottom is measured from the canvas's bottom edge, so a downward delta decreases
                // it.
                double newBottom = bottom - delta.Y;
                if (respectCanvasBounds && canvas != null)
                {
                    newBottom = Math.Min(Math.Max(newBottom, 0), canvas.ActualHeight - element.ActualHeight);
                }
                Canvas.SetBottom(element, newBottom);
            }
            else if (!double.IsNaN(top))
            {
                double newTop = top + delta.Y;
                if (respectCanvasBounds && canvas != null)
                {
                    newTop = Math.Min(Math.Max(newTop, 0), canvas.ActualHeight - element.ActualHeight);
                }
                Canvas.SetTop(element, newTop);
            }

            // Storing the new position makes the next delta incremental rather than cumulative
            // from the press.
            SetLastMousePosition(element, e.GetPosition(Window.GetWindow(element)));
        }

        /// <summary>
        /// Ends a drag only if one is active, releasing the capture taken on press and marking the
        /// release handled.
        /// </summary>
        private static void ElementMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement element = (FrameworkElement)sender;
            if (!GetIsDragMoving(element))
            {
                return;
            }

            SetIsDragMoving(element, false);
            element.ReleaseMouseCapture();
            e.Handled = true;
        }
    }
}
