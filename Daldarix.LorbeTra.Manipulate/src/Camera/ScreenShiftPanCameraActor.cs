using System.Windows;
using System.Windows.Input;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.UI.Cursors;

namespace Daldarix.LorbeTra.Manipulate.Camera
{
    /// <summary>
    /// A camera actor that shifts the camera center in the plane
    /// of the frame.  It produces the effect of sliding the lens
    /// in a view camera.
    /// </summary>
    public class ScreenShiftPanCameraActor : CameraMouseMotionActor
    {
        /// <summary>
        /// Construct a ScreenShiftPanCameraActor.
        /// </summary>
        /// <param name="cameraManipulationManager"></param>
        public ScreenShiftPanCameraActor(ICameraManipulationManager cameraManipulationManager)
            : base(cameraManipulationManager)
        {
        }

        /// <summary>
        /// Shifts ShiftCenter against the drag, scaled by ShiftCrop so the image follows the cursor
        /// at any crop. Example: a 100-pixel drag in an 800-pixel-wide viewport with ShiftCrop 1
        /// changes X by 100 * 1 * 2 / 800 = 0.25.
        /// </summary>
        public override bool MouseMotion(IViewport drawControl, Vector mouseMotion)
        {
            // Modify the x and y components of ShiftCenter by mouseMotion * the width and height of
            // the drawControl.
            // Concurrently multiply mouseMotion by the ShiftCrop so that the FOV is preserved.
            CameraManipulationManager.CameraData.ShiftCenter -= (mouseMotion.ToFloat2() * CameraManipulationManager.CameraData.ShiftCrop * 2) / new Float2(drawControl.Width, drawControl.Height);

            // DoModify applies the edited camera data; without it the shift does not reach the
            // view.
            CameraManipulationManager.DoModify();

            return true;
        }

        public override Cursor GetMouseCursorForActor()
        {
            return CustomCursors.CameraShiftCursor;
        }
    }
}
