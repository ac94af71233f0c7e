/*
 * Strategy that only builds a picking pass viewed through a decal's projection. SetDecalTarget
 * must be called before BuildPickingPassData, because the camera setup reads the decal without a
 * null check. The picking pass gets an orthographic camera aligned with the decal's local
 * projection, with decals turned off and all model objects generated. Every other pass builder is
 * empty, and it returns no post-processing data.
 */
using System;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.LorbeTra.Drawing;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.ProjectDrawing.DrawingStrategy.StrategyComponents;
using Daldarix.LorbeTra.ProjectDrawing.Interfaces;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.TransformHierarchy;

namespace Daldarix.LorbeTra.ProjectDrawing.DrawingStrategy;

public class DecalProjectionAnalysisStrategy : AProjectDrawingStrategy
{
    private IDecalDataModel decal;

    public DecalProjectionAnalysisStrategy
    (
        IProjectDocumentContextProvider documentContextProvider,
        SceneUser sceneUser,
        LightUser lightUser,
        ModelVisualization modelVisualization,
        ModelSceneIDMapping modelSceneIDMapping, ModelGroundShadowIDMapping modelGroundShadowIDMapping,
        CutPlaneUser cutPlaneUser
    ) : base(documentContextProvider, sceneUser, lightUser, modelVisualization, modelSceneIDMapping, modelGroundShadowIDMapping, cutPlaneUser)
    {
    }

    /// <summary>
    /// Replaces the base hook with an empty one; this strategy fetches no document services.
    /// </summary>
    protected override void DocumentInitialized()
    {
    }

    /// <summary>
    /// Stores the decal whose projection the next picking pass will use; it stays in place until it
    /// is replaced.
    /// </summary>
    public void SetDecalTarget(IDecalDataModel decal)
    {
        this.decal = decal;
    }

    public override void BuildWorldPassData(IDrawingPass pass, int worldPassIndex)
    {
        // Do nothing
    }

    public override bool IsSelectionPassRequired()
    {
        return false;
    }

    public override void BuildSelectionPassData(IDrawingPass pass)
    {
        // Do nothing
    }

    public override PostProcessingData GetPostProcessingData()
    {
        return null;
    }

    public override void BuildEnvironmentPassData(IDrawingPass pass, Guid environmentID)
    {
    }

    public override void BuildLocalLightingEnvironmentPassData(IDrawingPass pass, Guid environmentID)
    {
    }

    public override void BuildShadowPassData(IDrawingPass pass, Guid lightID)
    {
    }

    public override void BuildPlanarReflectionPassData(IDrawingPass pass, Guid planarReflectorID)
    {
    }

    public override void BuildPickingPassData(IDrawingPass pass)
    {
        BuildDecalCamera(pass);
        // Decals are hidden before model objects are generated, so the picking pass is built from
        // geometry alone.
        pass.FrameContext.DrawingSettings.ShowDecals = false;
        
        ModelVisualization.GenerateModelObjects(this, pass, null);
    }

    /// <summary>
    /// Builds an orthographic camera from the decal's projection and assigns it to the pass.
    /// </summary>
    private void BuildDecalCamera(IDrawingPass drawingPass)
    {
        // Detached decals, and decals with no part, use identity, so their projection is taken as
        // already in world space.
        Matrix34 partMatrix = Matrix34.Identity;

        if (!decal.DetachedDecal && decal.Part != null)
        {
            partMatrix = decal.Part.GetMeshWorldMatrix();
        }
        
        Matrix34 decalLocalMatrix = decal.LocalSpaceProjection;
        Matrix34 orthoMatrix = partMatrix;

        // Combines the decal's local projection with the part's world matrix.
        orthoMatrix = decalLocalMatrix * orthoMatrix;
        Float3 temp = orthoMatrix.B;
        // Swaps the B and C axes; only the new C axis, taken from the old B, is normalized.
        orthoMatrix.B = orthoMatrix.C;
        orthoMatrix.C = temp.Normalize();

        Frustum frustum = new Frustum();
        frustum.CameraType = Common.Base.Types.CameraTypes.Ortho;
        frustum.AspectRatio = 1f;
        frustum.CameraMatrix = orthoMatrix;
        // Near is the negative of far, so the depth range covers both sides of the decal. For
        // example, a maximum depth of 0.5 gives a range from -0.5 to 0.5.
        frustum.FarPlane = decal.MaximumProjectionDepth;
        frustum.NearPlane = -decal.MaximumProjectionDepth;
        // Aspect ratio 1 and ortho height 1 give a square view of one unit high, in the units of
        // the combined matrix.
        frustum.OrthoHeight = 1f;

        drawingPass.DrawingCamera.ViewFrustum = frustum;

        // Both camera flags are set after the frustum is assigned, on the same DrawingCamera.
        drawingPass.DrawingCamera.BlockDistanceRecalculation = true;
        drawingPass.DrawingCamera.DisableFrustumCulling = true;
    }

    public override void BuildFacePickingPassData(IDrawingPass pass, IPartInstanceDataModel part)
    {
    }
}
