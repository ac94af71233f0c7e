/*
 * Draws props and models as white metal with a fixed roughness of 0.2 in world and planar
 * reflection passes. The material override is set in PreBuildModelsHook and cleared in
 * PostBuildModelsHook, so it covers only the objects generated between them.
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
    public class GlossySnapshotDrawingStrategy : NormalSnapshotDrawingStrategy
    {
        public GlossySnapshotDrawingStrategy(IProjectDocumentContextProvider documentContextProvider, CameraUser cameraUser, IGlobalDrawingSettings globalDrawingSettings, LightUser lightUser, SceneUser sceneUser, ModelVisualization modelVisualization, BackgroundUser backgroundUser, IToolKit toolkit, ModelSceneIDMapping modelSceneIDMapping, ModelGroundShadowIDMapping modelGroundShadowIDMapping, CutPlaneUser cutPlaneUser)
            : base(documentContextProvider, cameraUser, globalDrawingSettings, lightUser, sceneUser, modelVisualization, backgroundUser, toolkit, modelSceneIDMapping, modelGroundShadowIDMapping, cutPlaneUser)
        {

        }

        protected override void PreBuildModelsHook(IDrawingPass pass)
        {
            MetalMaterial mm = new MetalMaterial();
            mm.SpecularColor = Color3F.White;
            // One fixed value for every drawable, unlike RoughnessSnapshotDrawingStrategy, which
            // reads roughness from each drawable.
            mm.Roughness = 0.2f;
            pass.DrawingState.MaterialOverride = mm;
        }

        protected override void PostBuildModelsHook(IDrawingPass pass)
        {
            // Resetting to null keeps later drawing on the same pass state free of the metal
            // override.
            pass.DrawingState.MaterialOverride = null;
        }
    }
}
