/*
 * Builds a single picking pass that looks at one model instance from a chosen side of its oriented
 * bounding box. The other passes are empty, no selection pass is asked for, and there is no
 * post-processing data. ModelDataModel and FaceSample have to be set before BuildPickingPassData
 * runs, since that method reads both.
 */
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.Graphics.Material;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.ProjectDrawing.DrawingStrategy.StrategyComponents;
using Daldarix.LorbeTra.ProjectDrawing.Interfaces;

namespace Daldarix.LorbeTra.ProjectDrawing.DrawingStrategy
{
    public class ShadowRelevanceSamplingDrawingStrategy : AProjectDrawingStrategy
    {
        public IModelInstanceDataModel ModelDataModel { get; set; }

        /// <summary>
        /// Picks which camera orientation BuildPickingPassData uses, from 0 to 4.
        /// </summary>
        public int FaceSample { get; set; }

        public ShadowRelevanceSamplingDrawingStrategy(
            IProjectDocumentContextProvider documentContextProvider,
            SceneUser sceneUser,
            LightUser lightUser,
            ModelVisualization modelVisualization, ModelSceneIDMapping modelSceneIDMapping, ModelGroundShadowIDMapping modelGroundShadowIDMapping, CutPlaneUser cutPlaneUser) : base(documentContextProvider, sceneUser, lightUser, modelVisualization, modelSceneIDMapping, modelGroundShadowIDMapping, cutPlaneUser)
        {
        }

        public override void BuildWorldPassData(IDrawingPass pass, int worldPassIndex)
        {
        }

        public override bool IsSelectionPassRequired()
        {
            return false;
        }

        public override void BuildSelectionPassData(IDrawingPass pass)
        {
        }

        public override PostProcessingData GetPostProcessingData()
        {
            return null;
        }

        public override void BuildPickingPassData(IDrawingPass pass)
        {
            // The model helpers come from the document context on every call and are not cached.
            var modelHelpers = DocumentContext.GetService<IModelHelpers>();

            var obb = modelHelpers.GetModelInstanceWorldSpaceBoundingBox(ModelDataModel);

            // Orthographic view with aspect 1 and height 1. The near and far planes at -1.2 and
            // 1.2 give a depth range of 2.4 that lies on both sides of the camera position.
            var frustum = new Daldarix.Common.Base.GeometryMath.Frustum();
            frustum.CameraType = CameraTypes.Ortho;
            frustum.AspectRatio = 1;
            frustum.OrthoHeight = 1;
            frustum.NearPlane = -1.2f;
            frustum.FarPlane = 1.2f;

            // The unit-box transform of the box's axis-aligned part is combined with the box's own
            // matrix. This gives axes a, b, c and origin d that map the unit box onto the oriented
            // box in world space.
            var basisMatrix = obb.aabb.GetTransformFromUnitBox() * obb.matrix;

            // Generate a view-camera that passes through the face that we want to test against.
            // We use negative planes since we are looking from the outside of the part (since it only renders the visible)
            switch (FaceSample)
            {
                // Origin d is passed unchanged in every case, so only the axes differ: 0 keeps a,
                // b, c; 1 negates c; 2 swaps a and c; 3 swaps them and negates the new third axis;
                // 4 rotates them to c, a, b. Any other value matches no case and leaves
                // CameraMatrix as the new Frustum starts it.
                case 0:
                    frustum.CameraMatrix = new Matrix34(basisMatrix.a, basisMatrix.b, basisMatrix.c, basisMatrix.d);
                    break;
                case 1:
                    frustum.CameraMatrix = new Matrix34(basisMatrix.a, basisMatrix.b, -basisMatrix.c, basisMatrix.d);
                    break;
                case 2:
                    frustum.CameraMatrix = new Matrix34(basisMatrix.c, basisMatrix.b, basisMatrix.a, basisMatrix.d);
                    break;
                case 3:
                    frustum.CameraMatrix = new Matrix34(basisMatrix.c, basisMatrix.b, -basisMatrix.a, basisMatrix.d);
                    break;
                case 4:
                    frustum.CameraMatrix = new Matrix34(basisMatrix.c, basisMatrix.a, basisMatrix.b, basisMatrix.d);
                    break;
            }

            pass.DrawingCamera.ViewFrustum = frustum;
            // Distance recalculation and frustum culling are turned off, hidden objects are shown
            // and decals are hidden. The pass then draws only the model itself, with this fixed
            // camera.
            pass.DrawingCamera.BlockDistanceRecalculation = true;
            pass.DrawingCamera.DisableFrustumCulling = true;
            pass.DrawingState.ShowAllHiddenObjects = true;
            pass.FrameContext.DrawingSettings.ShowDecals = false;
            ModelVisualization.SetupModelComponents(this, pass, ModelDataModel);
        }

        public override void BuildFacePickingPassData(IDrawingPass pass, IPartInstanceDataModel part)
        {
        }
    }
}
