/*
 * Strategy used for visibility baking. Its only work is BuildVisibilityBakingData, which collects
 * blocker meshes, each a mesh with its world transform, from the target part's model or from every
 * model in the current model set. World, selection and picking builders are empty, and it returns
 * no post-processing data. When the document context changes, it fetches the viewport extension
 * manager and the selecting mode. Initialize must supply the asset accessor, and TargetPart must
 * be set when only the local model is used.
 */
using System.Collections.Generic;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.LorbeTra.Drawing;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Low;
using Daldarix.LorbeTra.ProjectDrawing.DrawingStrategy.StrategyComponents;
using Daldarix.LorbeTra.ProjectDrawing.Interfaces;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.TransformHierarchy;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.LorbeTra.Drawing.ComputeExecutors;

namespace Daldarix.LorbeTra.ProjectDrawing.DrawingStrategy;

public class ProjectPartBakingDrawingStrategy : AProjectDrawingStrategy, IProjectDrawingStrategy
{
    private readonly IGlobalDrawingSettings globalDrawingSettings;

    private readonly CameraVisualization cameraVisualization;
    private readonly LightVisualization lightVisualization;
    private readonly CameraUser cameraUser;
    private readonly DecalUser decalUser;
    private readonly DropTargetVisualizer dropTargetVisualizer;
    private readonly AnimationVisualizer animationVisualizer;
    private readonly PhysicsPathVisualizer physicsPathVisualizer;

    private readonly IToolKit toolkit;

    private ISelectingMode selectingMode;
    private IViewportDrawingExtensionManager extensionManager;

    /// <summary>
    /// The part being baked; its model is the only source of blockers when LocalModelOnly is set or
    /// when there is no current model set.
    /// </summary>
    public IPartInstanceDataModel TargetPart { get; set; }

    /// <summary>
    /// When true, blockers come only from TargetPart's model, even if a model set is current.
    /// </summary>
    public bool LocalModelOnly { get; set; }

    public ProjectPartBakingDrawingStrategy(IProjectDocumentContextProvider documentContextProvider,
        CameraVisualization cameraVisualization, CameraUser cameraUser, IGlobalDrawingSettings globalDrawingSettings,
        LightUser lightUser, SceneUser sceneUser, DecalUser decalUser, DropTargetVisualizer dropTargetVisualizer,
        ModelVisualization modelVisualization, LightVisualization lightVisualization,
        AnimationVisualizer animationVisualizer, IToolKit toolkit,
        ModelSceneIDMapping modelSceneIDMapping, ModelGroundShadowIDMapping modelGroundShadowIDMapping,
        PhysicsPathVisualizer physicsPathVisualizer, CutPlaneUser cutPlaneUser
    ) : base(documentContextProvider, sceneUser, lightUser, modelVisualization, modelSceneIDMapping, modelGroundShadowIDMapping, cutPlaneUser)
    {
        this.toolkit = toolkit;
        this.physicsPathVisualizer = physicsPathVisualizer;
        this.animationVisualizer = animationVisualizer;
        this.lightVisualization = lightVisualization;
        this.dropTargetVisualizer = dropTargetVisualizer;
        this.decalUser = decalUser;
        this.globalDrawingSettings = globalDrawingSettings;
        this.cameraVisualization = cameraVisualization;
        this.cameraUser = cameraUser;
    }

    protected override void DocumentInitialized()
    {
        // Both services are fetched again on every document-context change, so they always match
        // the current document.
        extensionManager = DocumentContext.GetService<IViewportDrawingExtensionManager>();
        selectingMode = DocumentContext.GetService<ISelectingMode>();
    }

    public override void BuildWorldPassData(LorbeTra.Drawing.Interfaces.IDrawingPass pass, int worldPassIndex)
    {
        // Not used in this strategy
    }

    public override bool IsSelectionPassRequired()
    {
        return false;
    }

    public override void BuildSelectionPassData(LorbeTra.Drawing.Interfaces.IDrawingPass drawingPass)
    {
        // Not used in this strategy
    }

    public override PostProcessingData GetPostProcessingData()
    {
        return null;
    }

    public override void BuildPickingPassData(LorbeTra.Drawing.Interfaces.IDrawingPass pass)
    {
    }

    public override void BuildFacePickingPassData(LorbeTra.Drawing.Interfaces.IDrawingPass pass, IPartInstanceDataModel part)
    {
        // Not used in this strategy
    }

    public override List<BlockerMesh> BuildVisibilityBakingData(IDrawingPass pass, System.Guid bakingPartID)
    {
        List<BlockerMesh> blockers = new List<BlockerMesh>();

        // TargetPart must be set on this path, since its Model is read without a null check.
        if (LocalModelOnly || SimpleCurrents.CurrentModelSet == null)
        {
            IncludeModelPartsForBlockerVisibility(TargetPart.Model, blockers);
        }
        else
        {
            // Every model in the set is used, which includes the target part's own model.
            foreach (IModelInstanceDataModel model in SimpleCurrents.CurrentModelSet.Models)
            {
                IncludeModelPartsForBlockerVisibility(model, blockers);
            }
        }

        return blockers;
    }

    /// <summary>
    /// Appends one blocker for each eligible part, and a second one for parts whose mesh uses
    /// forced symmetry. For example, three eligible parts, one of them symmetric, add four
    /// blockers.
    /// </summary>
    private void IncludeModelPartsForBlockerVisibility(IModelInstanceDataModel model, List<BlockerMesh> blockers)
    {
        foreach (IPartInstanceDataModel part in model.Parts)
        {
            // Parts with no inventory part, or that are not active, cannot block.
            if (part.InventoryPart == null || !part.IsActive())
            {
                continue;
            }

            // Transparent materials are skipped unless they are MultiLayerRuntimeMaterial, which
            // still counts as a blocker. A part with no material counts as opaque.
            if (part.Material?.Material != null && part.Material.Material.IsTransparent() && 
                !(part.Material.Material is MultiLayerRuntimeMaterial))
            {
                // Skip transparent parts
                continue;
            }

            // An asset that is not an IMeshWrapper gives null, and that part is skipped.
            IMeshWrapper mesh = AssetAccessor.GetAsset(part.InventoryPart) as IMeshWrapper;

            if (mesh == null)
            {
                continue;
            }

            BlockerMesh blocker = new BlockerMesh();
            blocker.Transform = part.GetWorldMatrix();
            blocker.Mesh = mesh;
            blockers.Add(blocker);

            if (mesh.ForceSymmetry)
            {
                // if this part uses a symmetric mesh, blockers need to account for both sides of the part
                BlockerMesh symmetricBlocker = new BlockerMesh();
                // The mirrored copy uses the part's world matrix combined with the flip matrix of
                // the mesh's symmetry plane, and reuses the same mesh.
                symmetricBlocker.Transform = part.GetWorldMatrix() * mesh.ForcedSymmetricPlane.BuildFlipMatrix();
                symmetricBlocker.Mesh = mesh;
                blockers.Add(symmetricBlocker);
            }
        }
    }
}
