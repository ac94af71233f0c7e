/*
 * Snapshot strategy whose world pass draws every prop and model with a solid white material over a
 * transparent black clear color, producing a background mask. The camera and lighting are applied
 * as in a normal snapshot, and the material override is set on the pass before any objects are
 * generated.
 */
using Daldarix.Common.Asset.Direct3DWrapper;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.LorbeTra.Drawing;
using Daldarix.LorbeTra.Drawing.Low;
using Daldarix.LorbeTra.ProjectDrawing.DrawingStrategy.StrategyComponents;
using Daldarix.LorbeTra.ProjectDrawing.Interfaces;

namespace Daldarix.LorbeTra.ProjectDrawing.DrawingStrategy;

public class BackgroundMaskSnapshotDrawingStrategy : ASnapshotProjectDrawingStrategy
{
    public BackgroundMaskSnapshotDrawingStrategy(
        IProjectDocumentContextProvider documentContextProvider,
        CameraUser cameraUser,
        IGlobalDrawingSettings globalDrawingSettings,
        LightUser lightUser,
        SceneUser sceneUser,
        ModelVisualization modelVisualization,
        BackgroundUser backgroundUser,
        IToolKit toolkit,
        ModelSceneIDMapping modelSceneIDMapping,
        ModelGroundShadowIDMapping modelGroundShadowIDMapping,
        CutPlaneUser cutPlaneUser
    ) :
        base(documentContextProvider, cameraUser, globalDrawingSettings, lightUser, sceneUser, modelVisualization, backgroundUser, toolkit, modelSceneIDMapping, modelGroundShadowIDMapping, cutPlaneUser)
    {
    }

    public override void BuildWorldPassData(LorbeTra.Drawing.Interfaces.IDrawingPass pass, int worldPassIndex)
    {
        // Zero alpha keeps every pixel that no object covers fully transparent.
        pass.DrawingTarget.ClearColor = new Color4(0, 0, 0, 0);
        cameraUser.UseCurrentCamera(this, pass);
        LightUser.UseCurrentLighting(this, pass);

        // One plain white color material replaces every object's own material for this pass.
        var material = new ColorMaterial();
        material.Color = new Common.Base.Types.Color4F(1f, 1f, 1f, 1f);
        
        pass.DrawingState.MaterialOverride = material;
        // A new, empty texture set is paired with the override so that no texture from the objects
        // is used with the white material.
        pass.DrawingState.MaterialOverrideTextureSet = new TextureSet();
        
        // Both calls come after the override is set, so every generated prop and model object is
        // built under it.
        ModelVisualization.GeneratePropObjects(this, pass, null);
        ModelVisualization.GenerateModelObjects(this, pass, null);
    }
}
