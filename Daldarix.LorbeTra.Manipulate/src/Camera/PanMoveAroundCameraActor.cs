/*
 * Pans the camera without tilting the motion. Horizontal drags move the focus along the camera's
 * right vector flattened to the horizontal plane, and vertical drags move it along world Y. Both
 * moves are scaled by the visible extent at the focus distance, then DoModify is called.
 */
using System;

using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Drawing;

using System.Windows;
using Daldarix.UI.Cursors;
using System.Windows.Input;



namespace Daldarix.LorbeTra.Manipulate.Camera
{
    public class PanMoveAroundCameraActor : CameraMouseMotionActor
    {
        #region Instance Constructors & Finalizers


        public PanMoveAroundCameraActor(ICameraManipulationManager cameraManipulationManager) : base(cameraManipulationManager)
        {
        }

        #endregion

        #region Object Overrides

        public override bool MouseMotion(IViewport drawControl, Vector mouseMotion)
        {
            Float3 right = CameraManipulationManager.CameraData.GetRightVector();
            // Zeroing Y and normalizing again keeps sideways motion level even when the camera is
            // tilted.
            right.Y = 0.0f;
            right = right.Normalize();

            // Vertical motion uses world Y, not the camera's up vector, so looking down does not
            // turn vertical drags into forward motion.
            Float3 up = Float3.YAxis;

            Float2 viewingSize = CameraManipulationManager.CameraData.GetViewingSizeAtFocusDistance((float)drawControl.Width / (float)drawControl.Height);
            // The signs are the reverse of DollyPanCameraActor: the focus moves along +right with
            // positive X and against +Y with positive mouse Y.
            CameraManipulationManager.CameraData.Focus += right * viewingSize.X * (float)(mouseMotion.X / drawControl.Width) -
                                                             up * viewingSize.Y * (float)(mouseMotion.Y / drawControl.Height);
            CameraManipulationManager.DoModify();

            return true;
        }

        #endregion
        public override Cursor GetMouseCursorForActor()
        {
            return CustomCursors.CameraShiftCursor;
        }
    }
}
