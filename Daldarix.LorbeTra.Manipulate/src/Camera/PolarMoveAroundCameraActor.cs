/*
 * Moves the camera through the scene. Horizontal drags turn the view by rotating the focus about
 * the eye, and vertical drags shift the focus along the camera's forward direction flattened to
 * horizontal. Both parts come from linear plus signed-square mouse terms and are applied in one
 * event before DoModify.
 */
using System;

using Daldarix.Common.Interfaces.Drawing;

using System.Windows;
using Daldarix.Common.Base.Types;
using Daldarix.UI.Cursors;
using System.Windows.Input;



namespace Daldarix.LorbeTra.Manipulate.Camera
{
    public class PolarMoveAroundCameraActor : CameraMouseMotionActor
    {
        #region Instance Constructors & Finalizers


        public PolarMoveAroundCameraActor(ICameraManipulationManager cameraManipulationManager) : base(cameraManipulationManager)
        {
        }

        #endregion

        #region Object Overrides

        public override bool MouseMotion(IViewport viewport, Vector mouseMotion)
        {
            Vector accelerationMotion = new Vector((mouseMotion.X * mouseMotion.X * Math.Sign(mouseMotion.X)),
                                                   (mouseMotion.Y * mouseMotion.Y * Math.Sign(mouseMotion.Y)));

            float azimuthMotion = (float)(mouseMotion.X * CameraActorSettings.AzimuthRate +
                                          accelerationMotion.X * CameraActorSettings.AzimuthRate2);
            // Vertical motion uses MotionRate and MotionRate2 and becomes a distance below, not an
            // angle.
            float inclineMotion = (float)(mouseMotion.Y * CameraActorSettings.MotionRate +
                                          accelerationMotion.Y * CameraActorSettings.MotionRate2);
            //
            // Rotate the focus point about the eye.
            //
            CameraManipulationManager.CameraData.RotateFocusAroundEye(-azimuthMotion);
            //
            // Get the forward vector at y = 0, & normalize the vector.
            Float3 forward = CameraManipulationManager.CameraData.GetForwardVector();
            // Zeroing Y and normalizing keeps the move horizontal whatever the camera's incline.
            forward.Y = 0.0f;
            forward = forward.Normalize();
            //
            // Scale the vector by the incline motion & a scale factor, and add this to the focus.
            //
            CameraManipulationManager.CameraData.Focus += forward * -(inclineMotion * 10.0f);

            CameraManipulationManager.DoModify();

            return true;
        }

        #endregion
        public override Cursor GetMouseCursorForActor()
        {
            return CustomCursors.CameraRotateCursor;
        }
    }
}
