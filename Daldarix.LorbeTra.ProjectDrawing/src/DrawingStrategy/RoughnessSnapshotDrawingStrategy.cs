/*
 * Draws each prop and model as white metal that keeps the drawable's own IBL specular roughness,
 * so surfaces differ only in roughness. A ModifyDrawablesHook is installed before generation and
 * removed after it, so only drawables generated between the two hook calls are changed.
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
    public class RoughnessSnapshotDrawingStrategy : NormalSnapshotDrawingStrategy
    {
        public RoughnessSnapshotDrawingStrategy(IProjectDocumentContextProvider documentContextProvider, CameraUser cameraUser, IGlobalDrawingSettings globalDrawingSettings, LightUser lightUser, SceneUser sceneUser, ModelVisualization modelVisualization, BackgroundUser backgroundUser, IToolKit toolkit, ModelSceneIDMapping modelSceneIDMapping, ModelGroundShadowIDMapping modelGroundShadowIDMapping, CutPlaneUser cutPlaneUser)
            : base(documentContextProvider, cameraUser, globalDrawingSettings, lightUser, sceneUser, modelVisualization, backgroundUser, toolkit, modelSceneIDMapping, modelGroundShadowIDMapping, cutPlaneUser)
        {

        }

        protected override void PreBuildModelsHook(IDrawingPass pass)
        {
            // A per-drawable hook is used instead of one MaterialOverride because the roughness
            // has to be read from each drawable's own material before it is replaced.
            pass.DrawingState.ModifyDrawablesHook = (IDrawable d) =>
            {
                // The right-hand side is evaluated before the assignment, so the roughness comes
                // from the drawable's original material. For example, a material reporting 0.35
                // becomes white metal with roughness 0.35.
                d.Material = new MetalMaterial { Roughness = d.Material.GetIBLSpecularRoughness(), SpecularColor = Color3F.White };
                // The hook returns true for every drawable, so each one is treated the same.
                return true;
            };
        }

        protected override void PostBuildModelsHook(IDrawingPass pass)
        {
            // Removing the hook stops later drawables on the same pass state from being turned
            // into metal.
            pass.DrawingState.ModifyDrawablesHook = null;
        }
    }
}
