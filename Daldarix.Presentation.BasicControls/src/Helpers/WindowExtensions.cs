using System.Windows;
using System.Windows.Controls.Primitives;

namespace Daldarix.Presentation.BasicControls.Helpers
{
    /// <summary>
    /// Windows of elements and placing windows next to elements.
    /// </summary>
    public static class WindowExtensions
    {
        /// <summary>
        /// The window that holds the element; null when it is in none.
        /// </summary>
        public static Window GetWindow(this DependencyObject element)
        {
            return Window.GetWindow(element);
        }

        /// <summary>
        /// Moves the window beside the target on screen, on the side the mode names (below for
        /// any other mode), shifted by offset.
        /// </summary>
        public static void PositionAgainstElement(this Window window, FrameworkElement target, PlacementMode mode, Point offset = default(Point))
        {
            Point corner;
            switch (mode)
            {
                case PlacementMode.Right:
                    corner = new Point(target.ActualWidth, 0);
                    break;
                case PlacementMode.Left:
                    corner = new Point(-window.ActualWidth, 0);
                    break;
                case PlacementMode.Top:
                    corner = new Point(0, -window.ActualHeight);
                    break;
                default:
                    corner = new Point(0, target.ActualHeight);
                    break;
            }
            var position = target.PointToScreenDPI(corner);
            window.Left = position.X + offset.X;
            window.Top = position.Y + offset.Y;
        }
    }
}
