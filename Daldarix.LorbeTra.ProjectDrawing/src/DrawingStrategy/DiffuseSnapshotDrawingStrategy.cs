/*
 * Draws props and models with a plain white matte material in place of their own. The override is
 * set in PreBuildModelsHook and cleared in PostBuildModelsHook, so it covers only the objects that
 * NormalSnapshotDrawingStrategy generates between the two calls.
 */
using Daldarix.LorbeTra.ProjectDrawing.DrawingStrategy.StrategyComponents;
using Daldarix.LorbeTra.ProjectDrawing.Interfaces;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Graphics.Material;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.Common.Base.Types;
using Daldarix.LorbeTra.Drawing.Low;

namespace Daldarix.LorbeTra.ProjectDrawing.DrawingStrategy
{
    public class DiffuseSnapshotDrawingStrategy : NormalSnapshotDrawingStrategy
    {
        public DiffuseSnapshotDrawingStrategy(IProjectDocumentContextProvider documentContextProvider, CameraUser cameraUser, IGlobalDrawingSettings globalDrawingSettings, LightUser lightUser, SceneUser sceneUser, ModelVisualization modelVisualization, BackgroundUser backgroundUser, IToolKit toolkit, ModelSceneIDMapping modelSceneIDMapping, ModelGroundShadowIDMapping modelGroundShadowIDMapping, CutPlaneUser cutPlaneUser)
            : base(documentContextProvider, cameraUser, globalDrawingSettings, lightUser, sceneUser, modelVisualization, backgroundUser, toolkit, modelSceneIDMapping, modelGroundShadowIDMapping, cutPlaneUser)
        {

        }

        protected override void PreBuildModelsHook(IDrawingPass pass)
        {
            MatteMaterial mm = new MatteMaterial();
            // Full white (1, 1, 1), so every surface gets the same diffuse colour and only
            // lighting varies across the image.
            mm.DiffuseColor = new Color3F(1.0f, 1.0f, 1.0f);
            pass.DrawingState.MaterialOverride = mm;
        }

        protected override void PostBuildModelsHook(IDrawingPass pass)
        {
            // Without this reset, later drawing on the same pass state would still use the matte
            // override.
            pass.DrawingState.MaterialOverride = null;
        }
    }
}
