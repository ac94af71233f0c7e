/*
 * Lets the user tear the platform panel out of its dock by dragging the main window's title bar.
 * Title-bar mouse handlers record where the left button went down. Once the pointer moves past the
 * system drag thresholds while the window holds no capture, AvalonDock's non-public
 * DockingManager.Drag is called through reflection to float the panel's pane. The handlers share a
 * button-down flag, which release or leaving the title bar clears. Nothing is hooked until
 * Initialize runs.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using AvalonDock;
using Daldarix.Presentation.BasicControls;
using Daldarix.Presentation.BasicControls.Helpers;
using Daldarix.UI.Main;

namespace Daldarix.Rendering.ApplicationLayer
{
    public class PlatformDockingController
    {
        /// <summary>
        /// DPI-aware screen position of the pointer over the pane at tear-off; it stays at the
        /// origin until a drag starts.
        /// </summary>
        public Point FloatingWindowPoint { get; set; } = new Point(0.0, 0.0);
        private readonly MainWindow mainWindow;
        private readonly FrameworkElement dragableArea;
        private bool mouseDownOnHeader;
        private Point positionOfMouseDown;
        private FrameworkElement currentDragElement;

        public PlatformDockingController(MainWindow mainWindow)
        {
            this.mainWindow = mainWindow;
            // If the window has no title bar, this is null and every handler method returns
            // without attaching.
            dragableArea = mainWindow.PlatformTitlebar;
        }

        public void Initialize()
        {
            // Detaching first keeps repeated Initialize calls from registering each handler twice.
            DetachMouseHandlers();
            AttachMouseHandlers();
        }

        private void AttachMouseHandlers()
        {
            if (dragableArea == null)
                return;

            dragableArea.PreviewMouseLeftButtonDown += HeaderPreviewMouseLeftButtonDown;
            dragableArea.PreviewMouseMove += HeaderPreviewMouseMove;
            // Button release and mouse leave share one handler that only cancels the pending drag.
            dragableArea.PreviewMouseLeftButtonUp += HeaderPreviewMouseLeave;
            dragableArea.MouseLeave += HeaderPreviewMouseLeave;
        }

        private void DetachMouseHandlers()
        {
            if (dragableArea == null)
                return;

            dragableArea.PreviewMouseLeftButtonDown -= HeaderPreviewMouseLeftButtonDown;
            dragableArea.PreviewMouseMove -= HeaderPreviewMouseMove;
            dragableArea.PreviewMouseLeftButtonUp -= HeaderPreviewMouseLeave;
            dragableArea.MouseLeave -= HeaderPreviewMouseLeave;
        }

        private void HeaderPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Both positions are taken relative to the clicked element, so the move handler
            // compares points in one frame.
            currentDragElement = (FrameworkElement)e.OriginalSource;
            positionOfMouseDown = e.GetPosition(currentDragElement);
            mouseDownOnHeader = true;
        }

        private void HeaderPreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (Daldarix.Presentation.BasicControls.Touch.Instance.IsEnabled)
                return;

            if (mouseDownOnHeader && !mainWindow.IsMouseCaptured)
            {
                var positionBeforeDrag = e.GetPosition(currentDragElement);
                // With a 4-pixel threshold, a 5-pixel horizontal move starts tear-off, but 3
                // pixels on each axis does not.
                if (Math.Abs(positionBeforeDrag.X - positionOfMouseDown.X) > SystemParameters.MinimumHorizontalDragDistance
                    || Math.Abs(positionBeforeDrag.Y - positionOfMouseDown.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    BeginTearOff(e);
                }
            }
        }

        private void HeaderPreviewMouseLeave(object sender, MouseEventArgs e)
        {
            mouseDownOnHeader = false;
        }

        private void BeginTearOff(MouseEventArgs e)
        {
            // Tear-off starts only while the panel's state is None.
            if (mainWindow.PlatformPanel.State != DockableContentState.None)
                return;

            var pane = mainWindow.PlatformPanel.FindParent<DockablePane>();
            if (pane != null)
            {
                // Define method parameters.
                var paramTypes = new Type[] { typeof(DockablePane), typeof(Point), typeof(Point) };
                FloatingWindowPoint = ((Visual)pane).PointToScreenDPI(e.GetPosition(pane));
                var paramValues = new object[] { pane, FloatingWindowPoint, e.GetPosition(pane) };
                // The overload is matched by its exact parameter types, and if none is found the
                // drag is silently skipped.
                MethodInfo mi = typeof(DockingManager).GetMethod("Drag", BindingFlags.NonPublic | BindingFlags.Instance, null, paramTypes, null);
                if (mi != null)
                    mi.Invoke(mainWindow.DockingManager, paramValues);
            }
        }
    }
}
