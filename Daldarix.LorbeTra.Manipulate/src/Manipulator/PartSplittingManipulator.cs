/*
 * Binds mouse actors for part splitting. The left button gets a drag actor that passes each motion
 * step to the part splitting viewport data, while the middle button, right button and wheel keep
 * camera actors. SetMouseActors enables the viewport data. UnsetMouseActors removes all four
 * bindings, resets and disables the data, and forgets the bound viewport. The data is looked up
 * from the context on each use, so it can appear or vanish between calls.
 */
using System.Windows;
using System.Windows.Input;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using Daldarix.LorbeTra.Manipulate.Mouse;

namespace Daldarix.LorbeTra.Manipulate.Manipulator {
    /// <summary>
    /// Part splitting mode: a left drag paints the faces to split off, each motion step handed to
    /// the part splitting viewport data; the other buttons and the wheel keep moving the camera.
    /// Without viewport data the drag does nothing.
    /// </summary>
    public class PartSplittingManipulator : MouseActorManipulator {

        private readonly DelegatedMouseDragActor paintActor;
        /// <summary>
        /// Viewport the data was last initialized on; a drag on a different viewport initializes it
        /// again before forwarding.
        /// </summary>
        private IViewport boundViewport;

        public PartSplittingManipulator(IHierarchicalContext context) : base(context) {
            paintActor = new DelegatedMouseDragActor(Paint);
        }

        /// <summary>
        /// Looked up on every use; a null result makes Paint return false.
        /// </summary>
        private IPartSplittingViewportData ViewportData => Context.GetService<IPartSplittingViewportData>();

        /// <summary>
        /// Returns false when there is no data or it is disabled, and true after the step has been
        /// forwarded.
        /// </summary>
        private bool Paint(IViewport viewport, Point currentLoc, Point newLoc) {
            var viewportData = ViewportData;
            if (viewportData == null || !viewportData.Enabled) {
                return false;
            }
            if (boundViewport != viewport) {
                viewportData.InitializeOnViewport(viewport);
                boundViewport = viewport;
            }
            viewportData.MouseLocationChanged(viewport, currentLoc, newLoc);
            return true;
        }

        protected override void SetMouseActors(IMouseActorManager mouseActorManager, IProgressState progressState) {
            var viewportData = ViewportData;
            if (viewportData != null) {
                viewportData.Enabled = true;
            }
            mouseActorManager.SetMouseActor(MouseButton.Left, 1, paintActor);
            mouseActorManager.SetMouseActor(MouseButton.Middle, 1, CameraActors.DollyPan);
            mouseActorManager.SetMouseActor(MouseButton.Right, 1, CameraActors.PolarRotate);
            mouseActorManager.SetWheelActor(1, CameraActors.DollyAndAngleZoom);
        }

        protected override void UnsetMouseActors(IMouseActorManager mouseActorManager) {
            mouseActorManager.RemoveMouseActor(MouseButton.Left, 1);
            mouseActorManager.RemoveMouseActor(MouseButton.Middle, 1);
            mouseActorManager.RemoveMouseActor(MouseButton.Right, 1);
            mouseActorManager.RemoveWheelActor(1);
            var viewportData = ViewportData;
            // Clearing the bound viewport makes the first paint after reactivation call
            // InitializeOnViewport again, even on the same viewport.
            boundViewport = null;
            if (viewportData != null) {
                viewportData.Reset();
                viewportData.Enabled = false;
            }
        }
    }
}
