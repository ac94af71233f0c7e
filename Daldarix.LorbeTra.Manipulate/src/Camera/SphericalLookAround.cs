/*
 * Turns the view left or right about the world Y axis from horizontal drag; vertical motion does
 * not affect the result. The rotation matrix is handed to the manager's
 * CameraRoatationPositionChanger, and then DoModify and DoModify360 are called in that order on
 * every motion event.
 */
using System;

using Daldarix.Common.Interfaces.Drawing;

using System.Windows;
using Daldarix.Common.Base.Types;
using Daldarix.UI.Cursors;
using System.Windows.Input;


namespace Daldarix.LorbeTra.Manipulate.Camera
{
    public class SphericalLookAround : CameraMouseMotionActor
    {
        #region Instance Constructors & Finalizers


        public SphericalLookAround(ICameraManipulationManager cameraManipulationManager) : base(cameraManipulationManager)
        {
        }

        #endregion

        #region Object Overrides

        public override bool MouseMotion(IViewport viewport, Vector mouseMotion)
        {
            var accelerationMotion = new Vector((mouseMotion.X * mouseMotion.X * Math.Sign(mouseMotion.X)),
                                                   (mouseMotion.Y * mouseMotion.Y * Math.Sign(mouseMotion.Y)));

            // The angle is a linear term plus a signed-square term. Unlike the polar actors, it is
            // not negated.
            var azimuthMotion = (float)(mouseMotion.X * CameraActorSettings.AzimuthRate +
                                          accelerationMotion.X * CameraActorSettings.AzimuthRate2);


            // This is a plain rotation about the Y axis, not a rotation around a chosen point as
            // in the polar actors.
            Matrix34 createRotationOnY = Matrix34.Rotation(azimuthMotion, Float3.YAxis);

            // Here the camera data is not edited directly; the manager applies the matrix itself.
            CameraManipulationManager.CameraRoatationPositionChanger(createRotationOnY);
            CameraManipulationManager.DoModify();

            // DoModify360 runs after the ordinary DoModify, so each event triggers both
            // notifications.
            CameraManipulationManager.DoModify360();

            return true;
        }

        #endregion
        public override Cursor GetMouseCursorForActor()
        {
            return CustomCursors.CameraVrRotateCursor;
        }
    }
}
