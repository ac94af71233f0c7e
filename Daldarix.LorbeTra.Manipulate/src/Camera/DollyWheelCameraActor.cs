/*
 * Scales the camera's distance and ortho height together from horizontal mouse motion, so each
 * motion dollies the camera in or out by a bounded factor.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.UI.Cursors;

namespace Daldarix.LorbeTra.Manipulate.Camera
{
    /// <summary>
    /// A camera actor that adjusts the distance parameters, effectively
    /// dollying in when wheel is scrolled up.
    /// </summary>
    public class DollyWheelCameraActor : CameraMouseMotionActor
    {
        /// <summary>
        /// Construct a DollyWheelCameraActor
        /// </summary>
        /// <param name="cameraManipulationManager"></param>
        public DollyWheelCameraActor(ICameraManipulationManager cameraManipulationManager)
            : base(cameraManipulationManager)
        {
        }

        public override bool MouseMotion(IViewport drawControl, Vector mouseMotion)
        {
            var quadraticMouseMotion = new Vector(
                mouseMotion.X * mouseMotion.X * Math.Sign(mouseMotion.X),
                    mouseMotion.Y * mouseMotion.Y * Math.Sign(mouseMotion.Y));

            // Positive X shrinks the factor and moves the camera in. For example, X = 20 gives 1 -
            // 20 * .005 = 0.9, and the squared term adds nothing because DistanceRate2 is zero. Y
            // motion is ignored.
            var distance = (float)(1.0 -
                              (mouseMotion.X * CameraActorSettings.DistanceRate) +
                              (-quadraticMouseMotion.X * CameraActorSettings.DistanceRate2));
            
            // Clamping limits one call to a 50% change either way. For example, X = -200 would
            // give 2.0, which becomes 1.5.
            if (distance < 0.5f) distance = 0.5f;
            if (distance > 1.5f) distance = 1.5f;

            CameraManipulationManager.CameraData.Distance *= distance;
            // OrthoHeight takes the same factor so that ortho and perspective views zoom alike.
            CameraManipulationManager.CameraData.OrthoHeight *= distance;

            CameraManipulationManager.DoModify();

            return true;
        }

        public override Cursor GetMouseCursorForActor()
        {
            return CustomCursors.CameraZoomCursor;
        }
    }
}
