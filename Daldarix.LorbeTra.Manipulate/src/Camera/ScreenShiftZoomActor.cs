using System;
using System.Windows;
using System.Windows.Input;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.UI.Cursors;

namespace Daldarix.LorbeTra.Manipulate.Camera
{
    /// <summary>
    /// A camera actor that scales the shift crop of the frame,
    /// zooming the image within the plane of the frame.
    /// </summary>
    public class ScreenShiftZoomActor : CameraMouseMotionActor
    {
        /// <summary>
        /// Construct a ScreenShiftZoomActor.
        /// </summary>
        /// <param name="cameraManipulationManager"></param>
        public ScreenShiftZoomActor(ICameraManipulationManager cameraManipulationManager)
            : base(cameraManipulationManager)
        {
        }

        public override bool MouseMotion(IViewport drawControl, Vector mouseMotion)
        {
            // Signed square of the motion keeps the drag direction and grows faster than the
            // motion itself for large steps.
            var quadraticMouseMotion = new Vector(
                mouseMotion.X * mouseMotion.X * Math.Sign(mouseMotion.X),
                    mouseMotion.Y * mouseMotion.Y * Math.Sign(mouseMotion.Y));

            // Only horizontal motion changes the crop. Example: X = 50 gives 50 * 0.002 = 0.1,
            // because FovRate2 is 0.
            var fov = (float)((mouseMotion.X * CameraActorSettings.FovRate) +
                              (quadraticMouseMotion.X * CameraActorSettings.FovRate2));

            // This turns the change into a factor near 1, so 0.1 becomes 1.1 and ShiftCrop grows
            // by 10%.
            var crop = fov + 1.0f;

            // The clamp limits each event to between halving and one and a half times, and keeps
            // the factor positive so ShiftCrop never changes sign or reaches zero.
            if (crop < 0.5f) crop = 0.5f;
            if (crop > 1.5f) crop = 1.5f;
    
            CameraManipulationManager.CameraData.ShiftCrop *= crop;

            CameraManipulationManager.DoModify();

            return true;
        }

        public override Cursor GetMouseCursorForActor()
        {
            return CustomCursors.CameraZoomCursor;
        }
    }
}
