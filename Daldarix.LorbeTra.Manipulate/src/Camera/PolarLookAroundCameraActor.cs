/*
 * Maps each mouse drag to a turn of the view. MouseMotion converts the drag into azimuth and
 * incline amounts, applies both to the manager's shared camera data, then calls DoModify. The
 * cursor returned for the actor depends on the current camera's type.
 */
using System;

using Daldarix.Common.Interfaces.Drawing;

using System.Windows;
using Daldarix.Common.Base.Types;
using Daldarix.UI.Cursors;
using System.Windows.Input;


namespace Daldarix.LorbeTra.Manipulate.Camera
{
    /// <summary>
    /// Turns the view in place: the eye stays still and the focus swings around it.
    /// </summary>
    public class PolarLookAroundCameraActor : CameraMouseMotionActor
    {
        #region Instance Constructors & Finalizers


        public PolarLookAroundCameraActor(ICameraManipulationManager cameraManipulationManager) : base(cameraManipulationManager)
        {
        }

        #endregion

        #region Object Overrides

        public override bool MouseMotion(IViewport viewport, Vector mouseMotion)
        {
            // Each axis is squared but keeps its sign, so X = -3 gives -9 and fast drags turn more
            // than in proportion to slow ones.
            Vector accelerationMotion = new Vector((mouseMotion.X * mouseMotion.X * Math.Sign(mouseMotion.X)),
                                                   (mouseMotion.Y * mouseMotion.Y * Math.Sign(mouseMotion.Y)));

            // Linear rate plus accelerated rate: for X = 2 this is 2 * AzimuthRate + 4 *
            // AzimuthRate2.
            float azimuthMotion = (float)(mouseMotion.X * CameraActorSettings.AzimuthRate +
                                          accelerationMotion.X * CameraActorSettings.AzimuthRate2);
            float inclineMotion = (float)(mouseMotion.Y * CameraActorSettings.InclineRate +
                                          accelerationMotion.Y * CameraActorSettings.InclineRate2);
            //
            // Rotate the focus point about the eye.
            //
            CameraManipulationManager.CameraData.RotateFocusAroundEye(-azimuthMotion);
            //
            // Incline the focus point about the eye.
            //
            CameraManipulationManager.CameraData.InclineFocusAroundEye(-inclineMotion);

            // Runs once, after both turns, so a single notification covers the combined change.
            CameraManipulationManager.DoModify();

            return true;
        }

        #endregion

        /// <summary>
        /// If the manager or its current camera is null, the plain rotate cursor is returned.
        /// </summary>
        public override Cursor GetMouseCursorForActor()
        {
            // Virtual reality cameras get their own rotate cursor.
            if (CameraManipulationManager?.CurrentCamera != null &&
                CameraManipulationManager.CurrentCamera.CameraType == CameraTypes.Spherical)
            {
                return CustomCursors.CameraVrRotateCursor;
            }
            return CustomCursors.CameraRotateCursor;
        }
    }
}
