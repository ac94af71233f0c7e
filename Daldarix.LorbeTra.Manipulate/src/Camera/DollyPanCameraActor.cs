/*
 * Pans the camera by moving its focus point along the camera's own right and up vectors. The move
 * is scaled so that a drag across the viewport's full width shifts the focus by the view's full
 * width at the focus distance.
 */
using System;

using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Drawing;

using System.Windows;
using Daldarix.UI.Cursors;
using System.Windows.Input;



namespace Daldarix.LorbeTra.Manipulate.Camera
{
    public class DollyPanCameraActor : CameraMouseMotionActor
    {
        #region Instance Constructors & Finalizers


        public DollyPanCameraActor(ICameraManipulationManager cameraManipulationManager) : base(cameraManipulationManager)
        {
        }

        #endregion

        #region Object Overrides

        public override bool MouseMotion(IViewport drawControl, Vector mouseMotion)
        {
            Float3 right = CameraManipulationManager.CameraData.GetRightVector();
            Float3 up = CameraManipulationManager.CameraData.GetUpVector();

            // viewingSize is the visible width and height at the focus distance for the viewport's
            // width-to-height ratio.
            Float2 viewingSize = CameraManipulationManager.CameraData.GetViewingSizeAtFocusDistance((float)drawControl.Width / (float)drawControl.Height);
            // Mouse motion as a fraction of the viewport is multiplied by the visible extent. For
            // example, 100 px in an 800 px-wide view whose extent is 4 units moves the focus 0.5
            // units along -right. Positive Y moves the focus along +up.
            CameraManipulationManager.CameraData.Focus += -right * viewingSize.X * (float)(mouseMotion.X / drawControl.Width) +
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
