using System;
using System.Windows;
using System.Windows.Input;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.UI.Cursors;

namespace Daldarix.LorbeTra.Manipulate.Camera
{
    /// <summary>
    /// A camera actor that dollies the camera along its look vector and
    /// adjusts the field of view to maintain an image of universal scale.
    /// </summary>
    public class DollyAndAngleZoomCameraActor : CameraMouseMotionActor
    {
        /// <summary>
        /// Construct a DollyAndAngleZoomCameraActor.
        /// </summary>
        /// <param name="cameraManipulationManager"></param>
        public DollyAndAngleZoomCameraActor(ICameraManipulationManager cameraManipulationManager)
            : base(cameraManipulationManager)
        {
        }

        /// <summary>
        /// This dollies the camera and widens or narrows the angle together, so the scene at the
        /// focus distance keeps the same size on screen.
        /// </summary>
        public override bool MouseMotion(IViewport drawControl, Vector mouseMotion)
        {
            // Do not modify when in orthographic mode (since user cannot tell difference anyway)
            if (CameraManipulationManager.CameraData.CameraType == CameraTypes.Ortho)
                return false;

            var quadraticMouseMotion = new Vector(
                mouseMotion.X * mouseMotion.X * Math.Sign(mouseMotion.X),
                    mouseMotion.Y * mouseMotion.Y * Math.Sign(mouseMotion.Y));

            // The viewing size is measured before Distance changes, so the new field of view can
            // be solved to keep that size.
            var currentViewingSize = CameraManipulationManager.CameraData.GetViewingSizeAtFocusDistance((float)drawControl.Width/(float)drawControl.Height);
            // Dragging right moves the camera closer. Example: X = 40 gives 1 - 40 * 0.005 = 0.8.
            double distance = 1.0 -
                              (mouseMotion.X * CameraActorSettings.DistanceRate) +
                              (-quadraticMouseMotion.X * CameraActorSettings.DistanceRate2);
            // The clamp keeps the factor within 0.5..1.5 per event, so Distance stays positive.
            if (distance < 0.5) distance = 0.5;
            if (distance > 1.5) distance = 1.5;

            // This must run before Distance is updated because it already uses Distance *
            // distance. Swapping the two lines would apply the factor twice.
            CameraManipulationManager.CameraData.PerspectiveVFieldOfView = (float)(2.0 * Math.Atan2((double)currentViewingSize.Y * 0.5, CameraManipulationManager.CameraData.Distance*distance));
          
            CameraManipulationManager.CameraData.Distance *= (float)distance;

            CameraManipulationManager.DoModify();

            return true;
        }

        public override Cursor GetMouseCursorForActor()
        {
            return CustomCursors.CameraZoomCursor;
        }
    }
}
