/*
 * Orbits the camera from a mouse drag: horizontal motion changes azimuth and vertical motion
 * changes incline, each from a linear plus signed-square term. Without a manipulation focus both
 * angles are added to the camera's Azimuth and Incline. With a manipulation focus, an incline
 * rotation about the camera's right axis and an azimuth rotation about world Y, both through that
 * point, are combined; eye and focus are then transformed and the camera is rebuilt. DoModify
 * follows either branch.
 */
using System;
using Daldarix.Common.Interfaces.Drawing;
using System.Windows;
using Daldarix.Common.Base.Types;
using Daldarix.UI.Cursors;
using System.Windows.Input;



namespace Daldarix.LorbeTra.Manipulate.Camera
{
    public class PolarRotateCameraActor : CameraMouseMotionActor
    {
        #region Instance Constructors & Finalizers


        public PolarRotateCameraActor(ICameraManipulationManager cameraManipulationManager) : base(cameraManipulationManager)
        { }


        #endregion

        #region Object Overrides

        public override bool MouseMotion(IViewport viewport, Vector mouseMotion)
        {
            Vector accelerationMotion = new Vector((mouseMotion.X * mouseMotion.X * Math.Sign(mouseMotion.X)),
                                                   (mouseMotion.Y * mouseMotion.Y * Math.Sign(mouseMotion.Y)));

            float azimuthMotion = (float)(mouseMotion.X * CameraActorSettings.AzimuthRate +
                                          accelerationMotion.X * CameraActorSettings.AzimuthRate2);
            // Vertical motion uses the InclineRate pair, separate from the azimuth rates.
            float inclineMotion = (float)(mouseMotion.Y * CameraActorSettings.InclineRate +
                                          accelerationMotion.Y * CameraActorSettings.InclineRate2);
            //
            // Perform basic incline and azimuth modification.
            //
            CameraManipulationData cameraData = CameraManipulationManager.CameraData;
            // Neither angle is bounded here; the values are added as computed.
            if (!cameraData.EnableManipulationFocus)
            {
                cameraData.Azimuth += azimuthMotion;
                cameraData.Incline += inclineMotion;
            }
            else // Rotate around the manipulation focus.
            {
                Float3 eyePoint = cameraData.GetEyePoint();
                Float3 focusPoint = cameraData.Focus;

                // The right vector is read before any change, so the incline axis is the camera's
                // current horizontal axis through ManipulationFocus.
                Matrix34 inclineRotationMatrix =
                    Matrix34.RotationAroundPoint(-(inclineMotion), cameraData.GetRightVector(), cameraData.ManipulationFocus);

                Matrix34 azimuthRotationMatrix =
                   Matrix34.RotationAroundPoint(-(azimuthMotion), Float3.YAxis, cameraData.ManipulationFocus);

                // The matrix is built once so eye and focus get an identical transform. The
                // operand order matters, because rotations about different axes give different
                // results when swapped.
                Matrix34 combinedRotationMatrix = azimuthRotationMatrix * inclineRotationMatrix;

                Float3 rotatedFocusPoint = combinedRotationMatrix.Transform(focusPoint);
                Float3 roatedEyePoint = combinedRotationMatrix.Transform(eyePoint);

                // Both points were rotated about the same centre, so their separation is kept
                // while the viewing direction changes.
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
