/*
 * Pans the camera by fixed steps sized from the models' bounding sphere rather than from the drag
 * distance. GetBoundingsphre accumulates the world-space boxes of all models in the current model
 * set, as SphericalFlyCameraActor does. MouseMotion scales the sphere radius by DistanceRate and
 * moves the focus by that amount along the camera's right and up vectors, using only the sign of
 * each mouse axis. Without a model set nothing moves and false is returned.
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
    public class SphericalPanCameraActor : CameraMouseMotionActor
    {
        #region Instance Constructors & Finalizers


        public SphericalPanCameraActor(ICameraManipulationManager cameraManipulationManager) : base(cameraManipulationManager)
        {
        }

        /// <summary>
        /// The sphere is recomputed on every call. The model set must exist, because it is used
        /// without a null check inside the loop.
        /// </summary>
        public BoundingSphere GetBoundingsphre()
        {

            IModelSetDataModel currentModelSet = CameraManipulationManager.CurrentProjectCurrents?.CurrentModelSet;
            IModelHelpers modelHelpers = CameraManipulationManager.ModelHelpers;

            AxisAlignedBoundingBox sceneBoundingBox = new AxisAlignedBoundingBox();
            sceneBoundingBox.SetAccumulationStartValues();

            // Every model contributes, whatever its visibility, so hidden models still enlarge the
            // sphere.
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
            // This guard is what makes the unchecked model set access in GetBoundingsphre safe to
            // reach.
            if (CameraManipulationManager.CurrentProjectCurrents?.CurrentModelSet == null)
            {
                return false;
            }

            Float3 right = CameraManipulationManager.CameraData.GetRightVector();
            Float3 up = CameraManipulationManager.CameraData.GetUpVector();

            // calculate motion scale and center relative to bounding sphere of items in models (irrespective of surfaces visibility)
            BoundingSphere modelBoundingsphere = GetBoundingsphre();
            // For example, a radius of 20 with DistanceRate 0.01 gives a step of 0.2 units per
            // event.
            float modelczbss = modelBoundingsphere.Radius * CameraActorSettings.DistanceRate;



            // Only the sign is used, so drags of (1, 0) and (50, 0) both move the focus by -right
            // * modelczbss, and a zero axis adds nothing. A diagonal drag moves along both
            // vectors, giving a step about 1.41 times longer.
            CameraManipulationManager.CameraData.Focus += -right * (modelczbss) * Math.Sign(mouseMotion.X) + up * (modelczbss) * Math.Sign(mouseMotion.Y);


            CameraManipulationManager.DoModify();

            return true;
        }

        #endregion
        public override Cursor GetMouseCursorForActor()
        {
            return CustomCursors.CameraVrPanCursor;
        }
    }
}
