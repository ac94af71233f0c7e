/*
 * Dollies the camera by scaling its distance from a centre point by one clamped factor per mouse
 * motion event. Without a manipulation focus it scales the camera distance and the orthographic
 * height together. With a manipulation focus it scales both the focus and eye points about that
 * point and rebuilds the camera from them, then calls DoModify.
 */
using System;

using Daldarix.Common.Interfaces.Drawing;

using System.Windows;
using Daldarix.UI.Cursors;
using System.Windows.Input;
using Daldarix.Common.Base.Types;



namespace Daldarix.LorbeTra.Manipulate.Camera
{
    public class DollyZoomCameraActor : CameraMouseMotionActor
    {
        #region Instance Constructors & Finalizers


        public DollyZoomCameraActor(ICameraManipulationManager cameraManipulationManager) : base(cameraManipulationManager)
        {
        }

        #endregion

        #region Object Overrides

        public override bool MouseMotion(IViewport drawControl, Vector mouseMotion)
        {
            var accelerationMotion = new Vector((mouseMotion.X * mouseMotion.X * Math.Sign(mouseMotion.X)), (mouseMotion.Y * mouseMotion.Y * Math.Sign(mouseMotion.Y)));

            // The factor is 1 - (X - Y) * DistanceRate - signed(X²) * DistanceRate2, so positive X
            // lowers it and positive Y raises it. For example, X=0, Y=10 and DistanceRate 0.01
            // give 1 + 0.1 = 1.1. Only the horizontal axis gets the squared term.
            float distanceMotion = (float)(1 - (mouseMotion.X - mouseMotion.Y) * CameraActorSettings.DistanceRate + -(accelerationMotion.X) * CameraActorSettings.DistanceRate2);

            // The factor is clamped to [0.5, 1.5], so one event can at most halve the distance or
            // grow it by half.
            if (distanceMotion < 0.5f)
            {
                distanceMotion = 0.5f;
            }
            if (distanceMotion > 1.5f)
            {
                distanceMotion = 1.5f;
            }

            //
            // Dolly & Zoom the Camera.
            //
            if (!CameraManipulationManager.CameraData.EnableManipulationFocus)
            {
                // The ortho height is scaled by the same factor, so orthographic views zoom
                // together with the distance.
                CameraManipulationManager.CameraData.Distance *= distanceMotion;
                CameraManipulationManager.CameraData.OrthoHeight *= distanceMotion;
            }
            else
            {
                // Dumb Manipulation Focus
                //
                Float3 newFocus = CameraManipulationManager.CameraData.ManipulationFocus +
                                   (Float3.FromTo(CameraManipulationManager.CameraData.ManipulationFocus,
                                                  CameraManipulationManager.CameraData.Focus) * distanceMotion);
                Float3 newEye = CameraManipulationManager.CameraData.ManipulationFocus +
                                (Float3.FromTo(CameraManipulationManager.CameraData.ManipulationFocus,
                                               CameraManipulationManager.CameraData.GetEyePoint()) * distanceMotion);
                // Eye and focus are scaled about the same point by the same factor, so the view
                // direction stays the same while their separation scales.
                CameraManipulationManager.CameraData.FromPoints(newFocus, newEye);
            }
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
