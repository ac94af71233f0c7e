/*
 * Draws every generated prop and model with one dark, clear-coated paint instead of its own
 * material. Before generation it installs a ModifyDrawablesHook on the pass's drawing state, and
 * after generation it removes it. Only drawables produced between the two
 * NormalSnapshotDrawingStrategy hook calls are repainted, not the camera, scene or lighting set up
 * before them.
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
    public class BlackPaintSnapshotDrawingStrategy : NormalSnapshotDrawingStrategy
    {
        public BlackPaintSnapshotDrawingStrategy(IProjectDocumentContextProvider documentContextProvider, CameraUser cameraUser, IGlobalDrawingSettings globalDrawingSettings, LightUser lightUser, SceneUser sceneUser, ModelVisualization modelVisualization, BackgroundUser backgroundUser, IToolKit toolkit, ModelSceneIDMapping modelSceneIDMapping, ModelGroundShadowIDMapping modelGroundShadowIDMapping, CutPlaneUser cutPlaneUser)
            : base(documentContextProvider, cameraUser, globalDrawingSettings, lightUser, sceneUser, modelVisualization, backgroundUser, toolkit, modelSceneIDMapping, modelGroundShadowIDMapping, cutPlaneUser)
        {

        }        

        protected override void PreBuildModelsHook(IDrawingPass pass)
        {
            // Each drawable gets its own new PaintMaterial instance, whatever material it had
            // before.
            pass.DrawingState.ModifyDrawablesHook = (IDrawable d) => {
                // Diffuse is white times 0.01, about 1% grey. Clear coat 0.4 with roughness 1/1000
                // = 0.001 gives a nearly mirror-smooth coat.
                d.Material = new PaintMaterial { DiffuseColor = Color3F.White * 0.01f , ClearCoat = 0.4f, ClearcoatRoughness = 1.0f / 1000.0f};
                // The hook returns true for every drawable, so none is treated differently from
                // another.
                return true;
            };
        }

        protected override void PostBuildModelsHook(IDrawingPass pass)
        {
            // Clearing the hook keeps later drawing on the same pass state from being repainted.
            pass.DrawingState.ModifyDrawablesHook = null;
        }
    }
}
