/*
 * Draws props and models as white metal during world and planar reflection passes. The override is
 * set in PreBuildModelsHook and cleared in PostBuildModelsHook. Unlike
 * GlossySnapshotDrawingStrategy it sets no roughness, so the material keeps whatever roughness
 * MetalMaterial starts with.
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
    public class ReflectionSnapshotDrawingStrategy : NormalSnapshotDrawingStrategy
    {
        public ReflectionSnapshotDrawingStrategy(IProjectDocumentContextProvider documentContextProvider, CameraUser cameraUser, IGlobalDrawingSettings globalDrawingSettings, LightUser lightUser, SceneUser sceneUser, ModelVisualization modelVisualization, BackgroundUser backgroundUser, IToolKit toolkit, ModelSceneIDMapping modelSceneIDMapping, ModelGroundShadowIDMapping modelGroundShadowIDMapping, CutPlaneUser cutPlaneUser)
            : base(documentContextProvider, cameraUser, globalDrawingSettings, lightUser, sceneUser, modelVisualization, backgroundUser, toolkit, modelSceneIDMapping, modelGroundShadowIDMapping, cutPlaneUser)
        {

        }

        protected override void PreBuildModelsHook(IDrawingPass pass)
        {
            MetalMaterial mm = new MetalMaterial();
            mm.SpecularColor = Color3F.White;
            // One shared instance serves every prop and model generated in this pass.
            pass.DrawingState.MaterialOverride = mm;
        }

        protected override void PostBuildModelsHook(IDrawingPass pass)
        {
            // Clearing the override keeps later drawing on the same pass state from using the
            // metal material.
            pass.DrawingState.MaterialOverride = null;
        }
    }
}
