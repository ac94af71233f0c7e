/*
 * Flies the camera forward or backward along its view direction, with a step size tied to the size
 * of the loaded models. GetBoundingsphre unions the world-space boxes of every model in the
 * current model set into one axis-aligned box and takes its bounding sphere. MouseMotion uses that
 * radius and the eye's distance from the sphere centre to size the step, picks the direction from
 * the drag, moves eye and focus together, and calls DoModify. Without a current model set nothing
 * moves and false is returned.
 */
using System;

using Daldarix.Common.Interfaces.Drawing;

using System.Windows;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Manage;
using Daldarix.UI.Cursors;
using System.Windows.Input;

namespace Daldarix.LorbeTra.Manipulate.Camera
{
    public class SphericalFlyCameraActor : CameraMouseMotionActor
    {
        #region Instance Constructors & Finalizers


        public SphericalFlyCameraActor(ICameraManipulationManager cameraManipulationManager) : base(cameraManipulationManager)
        {
        }

        /// <summary>
        /// The sphere is recomputed on every call, so the cost grows with the number of models. The
        /// model set is read with ?. but used unchecked in the loop, so callers must first ensure
        /// it exists, as MouseMotion does.
        /// </summary>
        public BoundingSphere GetBoundingsphre()
        {

            IModelSetDataModel currentModelSet = CameraManipulationManager.CurrentProjectCurrents?.CurrentModelSet;
            IModelHelpers modelHelpers = CameraManipulationManager.ModelHelpers;

            AxisAlignedBoundingBox sceneBoundingBox = new AxisAlignedBoundingBox();
            sceneBoundingBox.SetAccumulationStartValues();

            // Each model's oriented world box is turned into an axis-aligned box before the union,
            // so the result encloses all models.
            foreach (var modelInstance in currentModelSet.Models)
            {
                OrientedBox worldSpaceBoundingBox = modelHelpers.GetModelInstanceWorldSpaceBoundingBox(modelInstance);
                AxisAlignedBoundingBox accummulationBoundingBox = worldSpaceBoundingBox.GetBoundingBox();
                sceneBoundingBox.Union(accummulationBoundingBox);
            }
            AxisAlignedBoundingBox framingBox = sceneBoundingBox;

            BoundingSphere framingSphere = framingBox.GetBoundingSphere();

            return framingSphere;

        }


        #endregion

        #region Object Overrides

        public override bool MouseMotion(IViewport drawControl, Vector mouseMotion)
        {
            if (CameraManipulationManager.CurrentProjectCurrents?.CurrentModelSet == null)
            {
                return false;
            }

            // The size comes from the difference of the two axes, so a drag with equal X and Y
            // gives zero. For example, X=5 and Y=-3 give 8 * DistanceRate.
            float distanceMotion = (float)(Math.Abs(mouseMotion.X - mouseMotion.Y) * CameraActorSettings.DistanceRate);

            // calculate motion scale and center relative to bounding sphere of items in models (irrespective of surfaces visibility)
            BoundingSphere modelBoundingsphere = GetBoundingsphre();

            // modelczbss is the scene-relative scale, the sphere radius times DistanceRate.
            float modelczbss = modelBoundingsphere.Radius * CameraActorSettings.DistanceRate;

            var DistanceToModel = Float3.FromTo(CameraManipulationManager.CameraData.GetEyePoint(), modelBoundingsphere.Center).Magnitude();


            // we want to zoom faster when far away, and slower when close
            if (DistanceToModel < modelBoundingsphere.Radius)
            {
                distanceMotion *= modelczbss;
            }
            else
            {
                distanceMotion = distanceMotion * modelczbss > distanceMotion * .05f ? distanceMotion * modelczbss : distanceMotion * .05f;

            }

            // Positive Y, or zero Y with negative X, makes the step negative and moves the camera
            // backward. All other drags move it forward along eye-to-focus.
            if (mouseMotion.Y > 0)
            {
                distanceMotion = -distanceMotion;
            }
            else if (mouseMotion.Y == 0 && mouseMotion.X < 0)
            {
                distanceMotion = -distanceMotion;
            }

            // Both points shift by the same vector, the unit eye-to-focus direction times the
            // step, so the distance and direction between them are kept.
            Float3 targetPoint = CameraManipulationManager.CameraData.Focus + Float3.FromTo(CameraManipulationManager.CameraData.GetEyePoint(), CameraManipulationManager.CameraData.Focus).Normalize() * distanceMotion;
            Float3 eye = CameraManipulationManager.CameraData.GetEyePoint() + Float3.FromTo(CameraManipulationManager.CameraData.GetEyePoint(), CameraManipulationManager.CameraData.Focus).Normalize() * distanceMotion;

            // The eye is read again for the second point, but FromPoints is only called after both
            // points are computed, so both use the pre-move eye.
            CameraManipulationManager.CameraData.FromPoints(targetPoint, eye);

            CameraManipulationManager.DoModify();

            return true;
        }

        public override Cursor GetMouseCursorForActor()
        {
            return CustomCursors.CameraVrZoomCursor;
        }
        #endregion

    }
}
