/*
 * Turns a mouse drag into a zoom. Each motion event scales either the orthographic view height or
 * the perspective vertical field of view by one bounded factor. MouseMotion builds that factor
 * from linear and signed-square parts of both mouse axes and writes the result into the camera
 * data held by the manipulation manager. It then calls DoModify so the change takes effect.
 */
using System;

using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Drawing;

using System.Windows;
using Daldarix.UI.Cursors;
using System.Windows.Input;

namespace Daldarix.LorbeTra.Manipulate.Camera
{
    public class AngleZoomCameraActor : CameraMouseMotionActor
    {
        #region Instance Constructors & Finalizers


        public AngleZoomCameraActor(ICameraManipulationManager cameraManipulationManager) : base(cameraManipulationManager)
        {
        }

        #endregion

        #region Object Overrides

        public override bool MouseMotion(IViewport drawControl, Vector mouseMotion)
        {
            // Each axis is squared with its sign kept, so fast drags grow faster than slow ones:
            // -3 gives -9 and 3 gives 9.
            var accelerationMotion = new Vector((mouseMotion.X * mouseMotion.X * Math.Sign(mouseMotion.X)), (mouseMotion.Y * mouseMotion.Y * Math.Sign(mouseMotion.Y)));
            float fovMotion = (float)(mouseMotion.X * CameraActorSettings.FovRate + accelerationMotion.X * CameraActorSettings.FovRate2);
            // Vertical motion uses the same FovRate pair as horizontal motion, so both axes feed
            // the one factor equally and their contributions simply add.
            float zoomMotion = (float)(mouseMotion.Y * CameraActorSettings.FovRate + accelerationMotion.Y * CameraActorSettings.FovRate2);
            // A factor of 1 means no change. For example, a combined motion of +0.2 gives 1.2,
            // which enlarges the field of view or ortho height by 20%.
            float motion = 1.0f + fovMotion + zoomMotion;
            // The factor is clamped to [0.5, 1.5], so one event can at most halve the value or
            // grow it by half.
            if (motion < 0.5f)
            {
                motion = 0.5f;
            }
            if (motion > 1.5f)
            {
                motion = 1.5f;
            }

            //
            // Zoom the Camera.
            //
            if (CameraManipulationManager.CameraData.CameraType == CameraTypes.Ortho)
            {
                // The ortho height has no bounds of its own; repeated events keep multiplying it
                // by the clamped factor.
                CameraManipulationManager.CameraData.OrthoHeight *= motion;
            }
            else
            {
                float newFov = CameraManipulationManager.CameraData.PerspectiveVFieldOfView * motion;
                // The field of view is kept between 1 and 179 degrees, expressed in radians. For
                // example, 0.5 rad * 1.5 = 0.75 rad, which stays as is, while 3.1 rad would be cut
                // to about 3.124.
                float minFov = (float)Math.PI / 180.0f; // Minimum angle.
                float maxFov = (float)Math.PI * 179.0f / 180f; // Maximum angle.
                if (newFov < minFov)
                {
                    newFov = minFov;
                }
                if (newFov > maxFov)
                {
                    newFov = maxFov;
                }
                CameraManipulationManager.CameraData.PerspectiveVFieldOfView = newFov;
            }
            // The camera data is modified before DoModify is called, and the method returns true
            // on every path.
            CameraManipulationManager.DoModify();
            return true;
        }

        #endregion
        public override Cursor GetMouseCursorForActor()
        {
            return CustomCursors.CameraZoomCursor;
        }
    }
}
