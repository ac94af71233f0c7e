/*
 * Snapshot strategy for an ambient-occlusion output image. The world pass uses the current camera,
 * only the scene's lighting, and all props and models. The environment pass is cleared to opaque
 * white before the inherited environment setup runs. The cameraUser field comes from the snapshot
 * base class.
 */
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.LorbeTra.Drawing.Low;
using Daldarix.LorbeTra.ProjectDrawing.DrawingStrategy.StrategyComponents;
using Daldarix.LorbeTra.ProjectDrawing.Interfaces;

namespace Daldarix.LorbeTra.ProjectDrawing.DrawingStrategy;

public class AmbientOcclusionOutputSnapshotDrawingStrategy : ASnapshotProjectDrawingStrategy
{
    public AmbientOcclusionOutputSnapshotDrawingStrategy(IProjectDocumentContextProvider documentContextProvider, CameraUser cameraUser, IGlobalDrawingSettings globalDrawingSettings, LightUser lightUser, SceneUser sceneUser, ModelVisualization modelVisualization, BackgroundUser backgroundUser, IToolKit toolkit, ModelSceneIDMapping modelSceneIDMapping, ModelGroundShadowIDMapping modelGroundShadowIDMapping, CutPlaneUser cutPlaneUser)
        : base(documentContextProvider, cameraUser, globalDrawingSettings, lightUser, sceneUser, modelVisualization, backgroundUser, toolkit, modelSceneIDMapping, modelGroundShadowIDMapping, cutPlaneUser)
    {
    }

    public override void BuildWorldPassData(LorbeTra.Drawing.Interfaces.IDrawingPass pass, int worldPassIndex)
    {
        cameraUser.UseCurrentCamera(this, pass);
        // Only the scene's lighting is applied here, not the full scene used by the default
        // environment pass.
        SceneUser.UseCurrentSceneLightingOnly(this, pass);

        ModelVisualization.GeneratePropObjects(this, pass, null);
        ModelVisualization.GenerateModelObjects(this, pass, null);
    }

    public override void BuildEnvironmentPassData(LorbeTra.Drawing.Interfaces.IDrawingPass pass, System.Guid environmentID)
    {
        // The clear color is set before the base call, so the environment is drawn over an opaque
        // white target.
        pass.DrawingTarget.ClearColor = new Color4(255, 255, 255, 255);
        base.BuildEnvironmentPassData(pass, environmentID);
    }
}
