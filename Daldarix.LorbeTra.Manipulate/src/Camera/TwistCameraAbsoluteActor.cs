/*
 * Adds a twist to the camera in proportion to horizontal mouse motion, then has the manipulation
 * manager apply it.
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
    /// A camera actor that twists the camera by an amount
    /// proportional to the horizontal mouse motion.
    /// </summary>
    public class TwistCameraAbsoluteActor : CameraMouseMotionActor
    {
        /// <summary>
        /// Construct a TwistCameraAbsoluteActor.
        /// </summary>
        /// <param name="cameraManipulationManager"></param>
        public TwistCameraAbsoluteActor(ICameraManipulationManager cameraManipulationManager)
            : base(cameraManipulationManager)
        {
        }

        public override bool MouseMotion(IViewport drawControl, Vector mouseMotion)
        {
            var quadraticMouseMotion = new Vector(
                mouseMotion.X * mouseMotion.X * Math.Sign(mouseMotion.X),
                    mouseMotion.Y * mouseMotion.Y * Math.Sign(mouseMotion.Y));

            // Only X counts: X = 100 adds 100 * .0005 = 0.05 to Twist, and the squared term
            // vanishes while TwistRate2 is zero. There is no clamp, so the twist keeps
            // accumulating with further motion.
            CameraManipulationManager.CameraData.Twist += (float)((mouseMotion.X * CameraActorSettings.TwistRate) +
                              (quadraticMouseMotion.X * CameraActorSettings.TwistRate2));

            // DoModify follows the change so that the new twist is applied.
            CameraManipulationManager.DoModify();

            return true;
        }

        public override Cursor GetMouseCursorForActor()
        {
            return CustomCursors.CameraTwistCursor;
        }
    }
}
