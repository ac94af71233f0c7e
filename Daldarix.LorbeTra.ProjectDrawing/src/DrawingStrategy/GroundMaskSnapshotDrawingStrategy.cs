/*
 * Builds a world pass with the current camera, scene and lighting but generates no props or
 * models, so the output holds only what those three calls add. It derives from
 * ASnapshotProjectDrawingStrategy rather than NormalSnapshotDrawingStrategy, so it has no model
 * hooks and does not override BuildPlanarReflectionPassData.
 */
using Daldarix.LorbeTra.ProjectDrawing.DrawingStrategy.StrategyComponents;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.LorbeTra.Drawing.Low;
using Daldarix.LorbeTra.ProjectDrawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Interfaces;

namespace Daldarix.LorbeTra.ProjectDrawing.DrawingStrategy
{
    public class GroundMaskSnapshotDrawingStrategy : ASnapshotProjectDrawingStrategy
    {
        public GroundMaskSnapshotDrawingStrategy(IProjectDocumentContextProvider documentContextProvider, CameraUser cameraUser, IGlobalDrawingSettings globalDrawingSettings, LightUser lightUser, SceneUser sceneUser, ModelVisualization modelVisualization, BackgroundUser backgroundUser, IToolKit toolkit, ModelSceneIDMapping modelSceneIDMapping, ModelGroundShadowIDMapping modelGroundShadowIDMapping, CutPlaneUser cutPlaneUser)
            : base(documentContextProvider, cameraUser, globalDrawingSettings, lightUser, sceneUser, modelVisualization, backgroundUser, toolkit, modelSceneIDMapping, modelGroundShadowIDMapping, cutPlaneUser)
        {

        }
      
        public override void BuildWorldPassData(IDrawingPass pass, int worldPassIndex)
        {
            // Same camera, scene and lighting order as the NormalSnapshotDrawingStrategy world
            // pass, with the model generation left out.
            cameraUser.UseCurrentCamera(this, pass);
            SceneUser.UseCurrentScene(this, pass);
            LightUser.UseCurrentLighting(this, pass);
        }
    }
}
