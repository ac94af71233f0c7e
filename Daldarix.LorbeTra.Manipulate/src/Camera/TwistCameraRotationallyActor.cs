using System;
using System.Windows;
using System.Windows.Input;

using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.LorbeTra.Manipulate.Interfaces;

namespace Daldarix.LorbeTra.Manipulate.Camera
{
    /// <summary>
    /// This actor is a drag type actor
    /// that spins the view about the center
    /// of the viewport, producing an effect of
    /// twisting the camera.
    /// </summary>
    public class TwistCameraRotationallyActor : IMouseDragActor
    {
        /// <summary>
        /// Kept so that StopDragging releases the same viewport that StartDragging captured.
        /// </summary>
        private IViewport dragViewport;
        private readonly ICameraManipulationManager cameraManipulationManager;

        /// <summary>
        /// Construct a TwistCameraRotationallyActor.
        /// </summary>
        /// <param name="cameraManipulationManager"></param>
        public TwistCameraRotationallyActor(ICameraManipulationManager cameraManipulationManager)
        {
            this.cameraManipulationManager = cameraManipulationManager;
        }

        /// <summary>
        /// Any location may start a drag as long as a manager is present.
        /// </summary>
        public bool TestWouldStartDragging(IViewport viewport, Point loc)
        {
            if (cameraManipulationManager == null)
                return false;

            return true;
        }
        /// <summary>
        /// Returning false means a press alone does not start the drag.
        /// </summary>
        public bool ShouldStartDraggingImmediately()
        {
            return false;
        }
        public bool StartDragging(IViewport viewport, Point loc)
        {
            if (cameraManipulationManager == null)
                return false;

            // BeginEditing here pairs with FinishEditing in StopDragging, so all twists made
            // during one drag belong to one edit.
            cameraManipulationManager.BeginEditing();

            dragViewport = viewport;
            dragViewport.StartDragging();

            return true;
        }

        /// <summary>
        /// MouseMotion when dragging - capture calculates offset pixels and handles accumutation
        /// internally, because we're dragging
        /// </summary>
        /// <param name="viewport"></param>
        /// <param name="currentLoc"></param>
        /// <param name="newLoc"></param>
        /// <returns></returns>
        public bool MouseMotion(IViewport viewport, Point currentLoc, Point newLoc)
        {
            // Vector from center of viewport to original starting position
            // of cursor
            Point viewCenter = new Point(viewport.Width / 2, viewport.Height / 2);
            // Offsets are taken from the viewport center with z = 0, so their cross product has
            // only a Z component.
            var rot0 = new Float3(currentLoc.X - viewCenter.X, currentLoc.Y - viewCenter.Y, 0);

            // Vector from center of viewport to current position of cursor
            var rot1 = new Float3(newLoc.X - viewCenter.X, newLoc.Y - viewCenter.Y, 0);

            // calculate the twist
            rot0 = rot0.Normalize();
            // After normalizing both offsets, the Z of their cross product is the sine of the
            // signed angle from the old cursor direction to the new one.
            rot1 = rot1.Normalize();
            // Example: moving from (100, 0) to (0, 100) relative to the center gives a cross Z of
            // 1, and Asin(1) = pi/2 is taken off Twist. Asin keeps each step within -pi/2..pi/2.
            Float3 rotCross = Float3.Cross(rot0, rot1);

            cameraManipulationManager.CameraData.Twist -= (float)Math.Asin(rotCross.Z);
            
            cameraManipulationManager.DoModify();
            
            return true;
        }

        public void StopDragging()
        {
            cameraManipulationManager.FinishEditing();

            // The null check covers StopDragging when no drag was started.
            if (dragViewport != null)
            {
                dragViewport.StopDragging();
            }
        }

        public Cursor GetCursorForDraggingActor()
        {
            return Cursors.Arrow;
        }
    }
}
