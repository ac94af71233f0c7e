using AvalonDock;
using Daldarix.Common.Animation.AnimationUi.Timeline;
using Daldarix.Presentation.BasicControls.Helpers;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using Daldarix.Presentation.BasicControls;
using Daldarix.UI.Main;
using Touch = Daldarix.Presentation.BasicControls.Touch;

namespace Daldarix.Common.Animation.AnimationUi.Controllers
{
    /// <summary>
    /// Represents the Timeline.TimelinePanel Controller which is responsible to handle the behaviour of the TimelinePanelView
    /// to simulate the drag it feature.
    /// </summary>
    public class TimelineDockingController
    {
        private readonly MainWindow mainWindow;

        private readonly IEnumerable<FrameworkElement> dragElements;

        private bool mouseDownOnHeader;
        private Point positionOfMouseDown;
        private FrameworkElement currentDragElement;

        /// <summary>
        /// Initializes a new instance of the <see cref="TimelineDockingController" /> class.
        /// </summary>
        /// <param name="mainWindow">The main window.</param>
        /// <param name="timeline">The animation timeline.</param>
        public TimelineDockingController(MainWindow mainWindow, TimelineView timeline)
        {
            this.mainWindow = mainWindow;
            this.dragElements = timeline.TimelineControl.DraggableAreas;
        }

        /// <summary>
        /// Initializes the instance.
        /// </summary>
        public void Initialize()
        {
            // Detaching first makes repeated calls idempotent: removing a handler that is not
            // attached is a no-op, so each element ends with exactly one subscription per event.
            this.DetachMouseHandlers();
            this.AttachMouseHandlers();
        }

        /// <summary>
        /// Attaches the mouse handlers.
        /// </summary>
        private void AttachMouseHandlers()
        {
            // A null set of draggable areas means the panel has nothing to drag by; both attach
            // and detach then do nothing.
            if (this.dragElements == null)
            {
                return;
            }

            foreach (var e in this.dragElements)
            {
                e.PreviewMouseLeftButtonDown += this.HeaderPreviewMouseLeftButtonDown;
                e.PreviewMouseMove += this.HeaderPreviewMouseMove;
                // Releasing the button and leaving the element share one handler, so either ends a
                // pending drag before it reaches the drag threshold.
                e.PreviewMouseLeftButtonUp += this.HeaderPreviewMouseLeave;
                e.MouseLeave += this.HeaderPreviewMouseLeave;
            }
        }

        /// <summary>
        /// Detaches the mouse handlers.
        /// </summary>
        private void DetachMouseHandlers()
        {
            if (this.dragElements == null)
            {
                return;
            }

            foreach (var e in this.dragElements)
            {
                e.PreviewMouseLeftButtonDown -= this.HeaderPreviewMouseLeftButtonDown;
                e.PreviewMouseMove -= this.HeaderPreviewMouseMove;
                e.PreviewMouseLeftButtonUp -= this.HeaderPreviewMouseLeave;
                e.MouseLeave -= this.HeaderPreviewMouseLeave;
            }
        }

        /// <summary>
        /// Handles the MouseLeave event of the Header control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="mouseEventArgs">The <see cref="MouseEventArgs"/> instance containing the event data.</param>
        private void HeaderPreviewMouseLeave(object sender, MouseEventArgs mouseEventArgs)
        {
            this.mouseDownOnHeader = false;
        }

        /// <summary>
        /// Handles the PreviewMouseMove event of the Header control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseEventArgs"/> instance containing the event data.</param>
        private void HeaderPreviewMouseMove(object sender, MouseEventArgs e)
        {
            // With touch input enabled the tear-off gesture is never started from mouse movement.
            if (Touch.Instance.IsEnabled)
            {
                return;
            }

            //we only want 1 capture at a time
            if (this.mouseDownOnHeader && !this.mainWindow.IsMouseCaptured)
            {
                var positionRelativeToHeader = e.GetPosition(this.currentDragElement);
                // The move must exceed the system drag distance on either axis, measured in the
                // coordinates of the element pressed, so a plain click does not tear the panel
                // off.
                if (Math.Abs(positionRelativeToHeader.X - this.positionOfMouseDown.X) > SystemParameters.MinimumHorizontalDragDistance
                    || Math.Abs(positionRelativeToHeader.Y - this.positionOfMouseDown.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    this.BeginTearOff(e);
                }
            }
        }

        /// <summary>
        /// Handles the PreviewMouseLeftButtonDown event of the Header control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        private void HeaderPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Position is recorded relative to the exact element under the cursor, so the move
            // handler must measure against this same element.
            this.currentDragElement = (FrameworkElement)e.OriginalSource;
            this.positionOfMouseDown = e.GetPosition(this.currentDragElement);
            this.mouseDownOnHeader = true;
        }

        /// <summary>
        /// Begins the tear off of the timeline panel.
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.Input.MouseEventArgs"/> instance containing the event data.</param>
        private void BeginTearOff(MouseEventArgs e)
        {
            // The tear-off is only attempted while the panel state is None, per the comment below;
            // floating or already-docked states leave it untouched.
            if (this.mainWindow.TimelinePanel.State != DockableContentState.None)
            {
                return;//we only want to allow tearoff if the pane isn't already floating or docked
            }
            var parentPane = this.mainWindow.TimelinePanel.FindParent<DockablePane>();
            if (parentPane != null)
            {
                // DockingManager's Drag is not public, so it is looked up by reflection with this
                // exact signature: the pane, the pointer in screen coordinates (DPI-corrected),
                // and the pointer relative to the pane.
                var argumentTypes = new[] { typeof(DockablePane), typeof(Point), typeof(Point) };
                var arguments = new object[]
                {
                    parentPane,
                    parentPane.PointToScreenDPI(e.GetPosition(parentPane)),
                    e.GetPosition(parentPane)
                };
                var method = typeof(DockingManager).GetMethod("Drag", BindingFlags.NonPublic | BindingFlags.Instance, null, argumentTypes, null);
                // If the library no longer has a matching method, the tear-off silently does
                // nothing instead of throwing.
                if (method != null)
                {
                    method.Invoke(this.mainWindow.DockingManager, arguments);
                }
            }
        }
    }
}
