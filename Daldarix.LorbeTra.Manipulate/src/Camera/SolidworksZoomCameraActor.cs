using System.Windows;
using System.Windows.Input;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using Daldarix.UI.Cursors;

namespace Daldarix.LorbeTra.Manipulate.Camera
{
    /// <summary>
    /// Solidworks-style zoom camera actor based on mouse wheel scrolling.
    /// </summary>
    public class SolidworksZoomCameraActor : IMouseScrollActor
    {
        private readonly ICameraManipulationManager cameraManipulationManager;

        private ICameraManipulationManager CameraManipulationManager
        {
            get { return cameraManipulationManager; }
        }

        public SolidworksZoomCameraActor(
            ICameraManipulationManager cameraManipulationManager)
        {
            this.cameraManipulationManager = cameraManipulationManager;

            return;
        }

        // IMouseScrollActor methods
        public bool MouseScroll(IViewport drawControl, Point mouseLocation, int scrollDirection)
        {
            // Each notch in multiplies Distance by 0.9, and each notch out divides by 0.9, so one
            // in and one out cancel exactly.
            var zoomMultiplicationFactor = .9f;

            // attach the camera - camera must be attached before calling the
            // manipulation manager.  When the camera is live, this simply returns 
            CameraManipulationManager.AttachToCurrentCamera();

            // Only the sign of the scroll is used; its magnitude is ignored. A positive value
            // zooms out.
            if (scrollDirection > 0)
            {
                // zooming out: the focus of the camera stays where it is
                CameraManipulationManager.CameraData.Distance *= 1.0f / zoomMultiplicationFactor;
                CameraManipulationManager.CameraData.OrthoHeight *= 1.0f / zoomMultiplicationFactor;
            }
            else
            {
                // Zooming in is a bit more complicated than what Samples does: we want the focus of the camera to
                // follow the cursor.
                Float3 upVector = CameraManipulationManager.CameraData.GetUpVector();
                Float3 rightVector = CameraManipulationManager.CameraData.GetRightVector();

                // The viewing size is taken at the current distance, before the zoom-in shrinks
                // it.
                Float2 viewingSize = CameraManipulationManager.CameraData.GetViewingSizeAtFocusDistance((float)drawControl.Width / (float)drawControl.Height);

                // viewportX/Y are the pixel offsets of the cursor from the viewport center, +Y is *up*
                var viewportX = (drawControl.Width / 2) - mouseLocation.X;
                // Example: with the cursor at (600, 300) in an 800x600 viewport, viewportX = -200
                // and viewportY = 0.
                var viewportY = (drawControl.Height / 2) - mouseLocation.Y;

                // Focus moves one seventh of the cursor's fractional offset times the viewing
                // size. In the example above, it moves right by viewingSize.X * 200 / 800 / 7.
                // Repeated notches therefore drift the focus toward the point under the cursor.
                CameraManipulationManager.CameraData.Focus += (-rightVector * viewingSize.X * (float)(viewportX / drawControl.Width / 7)) + (upVector * viewingSize.Y * (float)(viewportY / drawControl.Height / 7));

                // Distance shrinks after Focus has moved, so the shift above uses the pre-zoom
                // viewing size.
                CameraManipulationManager.CameraData.Distance *= zoomMultiplicationFactor;
                CameraManipulationManager.CameraData.OrthoHeight *= zoomMultiplicationFactor;
            }

            CameraManipulationManager.DoModify();

            return true;
        }

        // IMouseActor methods
        public Cursor GetCursorForDraggingActor()
        {
            return Cursors.Arrow;
        }
    }
}
