/*
 * Turns horizontal mouse motion into a rotation of the camera about the world Y axis; vertical
 * motion is not used. Without a manipulation focus it adds the angle to the camera azimuth. With a
 * manipulation focus it rotates both the eye and focus points about a vertical axis through that
 * point and rebuilds the camera from them. DoModify is then called.
 */
using System;
using Daldarix.Common.Interfaces.Drawing;
using System.Windows;
using Daldarix.Common.Base.Types;
using Daldarix.UI.Cursors;
using System.Windows.Input;



namespace Daldarix.LorbeTra.Manipulate.Camera
{
    public class PolarAzimuthalRotateCameraActor : CameraMouseMotionActor
    {
        #region Instance Constructors & Finalizers


        public PolarAzimuthalRotateCameraActor(ICameraManipulationManager cameraManipulationManager) : base(cameraManipulationManager)
        { }


        #endregion

        #region Object Overrides

        public override bool MouseMotion(IViewport viewport, Vector mouseMotion)
        {
            // Only the X component of this vector is used below.
            Vector accelerationMotion = new Vector((mouseMotion.X * mouseMotion.X * Math.Sign(mouseMotion.X)),
                                                  (mouseMotion.Y * mouseMotion.Y * Math.Sign(mouseMotion.Y)));

            // The angle is a linear term plus a signed-square term. For example, X=4 gives 4 *
            // AzimuthRate + 16 * AzimuthRate2.
            float azimuthMotion = (float)(mouseMotion.X * CameraActorSettings.AzimuthRate + accelerationMotion.X * CameraActorSettings.AzimuthRate2);
            //
            // Perform basic azimuth modification.
            //
            CameraManipulationData cameraData = CameraManipulationManager.CameraData;
            if (!cameraData.EnableManipulationFocus)
            {
                cameraData.Azimuth += azimuthMotion;
            }
            else // Rotate around the manipulation focus.
            {
                Float3 eyePoint = cameraData.GetEyePoint();
                Float3 focusPoint = cameraData.Focus;

                // The negated angle is applied about a vertical axis through ManipulationFocus.
                // Eye and focus are transformed by the same matrix, so the distance between them
                // is kept.
                Matrix34 azimuthRotationMatrix =
                   Matrix34.RotationAroundPoint(-(azimuthMotion), Float3.YAxis, cameraData.ManipulationFocus);

                Float3 rotatedFocusPoint = azimuthRotationMatrix.Transform(focusPoint);
                Float3 roatedEyePoint = azimuthRotationMatrix.Transform(eyePoint);

                // FromPoints rebuilds the camera's stored state from the rotated focus and eye.
                cameraData.FromPoints(rotatedFocusPoint, roatedEyePoint);
            }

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
