using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.Asset.Direct3DWrapper;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.LorbeTra.Drawing.Base;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Low;
using Daldarix.LorbeTra.ProjectDrawing.DrawingStrategy.StrategyComponents;
using Daldarix.LorbeTra.ProjectDrawing.Interfaces;

namespace Daldarix.LorbeTra.ProjectDrawing.DrawingStrategy;

/// <summary>
/// Draws the project as the viewport shows it: the current camera, scene, lighting, cut planes,
/// models and props, the node under a drag in its preview material, and, as the frame's drawing
/// settings ask, the cameras, lights, animation and physics paths; the registered extensions
/// add to the world pass. Picking draws the same nodes as pickables.
/// </summary>
public class ViewportProjectDrawingStrategy : AProjectDrawingStrategy, IViewportProjectDrawingStrategy
{
    private readonly IGlobalDrawingSettings globalDrawingSettings;

    private readonly CameraVisualization cameraVisualization;
    private readonly LightVisualization lightVisualization;
    private readonly CameraUser cameraUser;
    private readonly DecalUser decalUser;
    private readonly DropTargetVisualizer dropTargetVisualizer;
    private readonly AnimationVisualizer animationVisualizer;
    private readonly PhysicsPathVisualizer physicsPathVisualizer;
    private readonly CutPlaneVisualizer cutPlaneVisualizer;

    private ISelectingMode selectingMode;
    private IViewportDrawingExtensionManager extensionManager;

    public IBaseDataModel DropTarget { get; set; }

    public UserMaterial DropTargetMaterial { get; set; }

    public TextureSet DropTargetMaterialTextureSet { get; set; }

    public List<IBaseDataModel> IgnoreNodes { get; set; } = new List<IBaseDataModel>();

    public ViewportProjectDrawingStrategy(IProjectDocumentContextProvider documentContextProvider,
        CameraVisualization cameraVisualization, CameraUser cameraUser, IGlobalDrawingSettings globalDrawingSettings,
        LightUser lightUser, SceneUser sceneUser, DecalUser decalUser, DropTargetVisualizer dropTargetVisualizer,
        ModelVisualization modelVisualization, LightVisualization lightVisualization,
        AnimationVisualizer animationVisualizer, IToolKit toolkit,
        ModelSceneIDMapping modelSceneIDMapping, ModelGroundShadowIDMapping modelGroundShadowIDMapping,
        PhysicsPathVisualizer physicsPathVisualizer, CutPlaneVisualizer cutPlaneVisualizer, CutPlaneUser cutPlaneUser
    ) : base(documentContextProvider, sceneUser, lightUser, modelVisualization, modelSceneIDMapping, modelGroundShadowIDMapping, cutPlaneUser)
    {
        this.cutPlaneVisualizer = cutPlaneVisualizer;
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
        extensionManager = DocumentContext.GetService<IViewportDrawingExtensionManager>();
        selectingMode = DocumentContext.GetService<ISelectingMode>();
    }

    /// <summary>
    /// The pre-extensions run before the nodes are added, so what they set on the pass (a
    /// material override, say) applies to them; the others run after.
    /// </summary>
    public override void BuildWorldPassData(IDrawingPass pass, int worldPassIndex)
    {
        cameraUser.UseCurrentCamera(this, pass);

        foreach (var extension in extensionManager.PreExtensions)
            extension.BuildWorldPass(this, pass);

        SceneUser.UseCurrentScene(this, pass, true);
        LightUser.UseCurrentLighting(this, pass);

        // The drop target is left out here and drawn once more below in its preview material.
        var exclusions = Exclusions();
        if (DropTarget != null)
            exclusions.Add(DropTarget);
        CutPlaneUser.SetupCutPlanesInModelSet(this, pass, SimpleCurrents.CurrentModelSet, exclusions);
        ModelVisualization.GenerateModelObjects(this, pass, exclusions);
        ModelVisualization.GeneratePropObjects(this, pass, exclusions);
        dropTargetVisualizer.ShowDropTarget(this, pass, DropTarget, DropTargetMaterial, DropTargetMaterialTextureSet);

        ShowEditingAids(pass);
        if (SimpleCurrents.CurrentModelSet != null && Selection != null)
            cutPlaneVisualizer.ShowSelectedCutPlanes(SimpleCurrents.CurrentModelSet, Selection.OfType<ICutPlaneDataModel>(), this, pass);

        foreach (var extension in extensionManager.Extensions)
            extension.BuildWorldPass(this, pass);
        foreach (var extension in extensionManager.PostExtensions)
            extension.BuildWorldPass(this, pass);
    }

    /// <summary>
    /// The looked-through spherical camera shows no selection outline.
    /// </summary>
    public override bool IsSelectionPassRequired()
    {
        if (SimpleCurrents.CurrentCamera?.CameraType == CameraTypes.Spherical)
            return false;
        return Selection != null && Selection.Any();
    }

    /// <summary>
    /// The pass has one outline colour, that of the last kind of node selected.
    /// </summary>
    public override void BuildSelectionPassData(IDrawingPass pass)
    {
        cameraUser.UseCurrentCamera(this, pass);
        var modelSet = SimpleCurrents.CurrentModelSet;
        foreach (var data in Selection)
        {
            if (data is IModelInstanceDataModel model)
            {
                // Selected models of other model sets are not in the picture.
                if (modelSet == null || !modelSet.Models.Contains(model))
                    continue;
                ModelVisualization.SetupModelComponents(this, pass, model);
                pass.DrawingState.ObjectSelectionColor = globalDrawingSettings.ObjectModelSelectionColor;
            }
            else if (data is IPartInstanceDataModel part)
            {
                if (modelSet == null || !modelSet.Models.Contains(part.Model))
                    continue;
                // A part is outlined with all its child parts.
                foreach (var child in part.FindAllRecursiveChildPartsAndSelf())
                    ModelVisualization.SetupModelComponents(this, pass, child);
                pass.DrawingState.ObjectSelectionColor = PartSelectionColor();
            }
            else if (data is IInventoryMaterialDataModel material)
            {
                // Every part of the current model set that wears the material is outlined.
                if (modelSet != null)
                {
                    foreach (var materialPart in modelSet.Models.SelectMany(m => m.Parts).Where(p => p.Material == material).Distinct())
                        ModelVisualization.SetupModelComponents(this, pass, materialPart);
                }
                pass.DrawingState.ObjectSelectionColor = globalDrawingSettings.ObjectMaterialSelectionColor;
            }
            else if (data is ILightDataModel light)
            {
                lightVisualization.GenerateLightObject(this, pass, light);
                pass.DrawingState.ObjectSelectionColor = globalDrawingSettings.ObjectModelSelectionColor;
            }
            else if (data is ICameraDataModel camera)
            {
                // The camera looked through is not drawn.
                if (camera == SimpleCurrents.CurrentCamera)
                    continue;
                cameraVisualization.ShowCamera(this, pass, camera);
                pass.DrawingState.ObjectSelectionColor = globalDrawingSettings.ObjectModelSelectionColor;
            }
            else if (data is IDecalDataModel decal)
            {
                decalUser.SetupDecalNode(this, pass, decal, null);
                pass.DrawingState.ObjectSelectionColor = PartSelectionColor();
            }
            else if (data is ICutPlaneDataModel cutPlane && modelSet != null)
            {
                cutPlaneVisualizer.ShowSelectedCutPlanes(modelSet, new[] { cutPlane }, this, pass);
                pass.DrawingState.ObjectSelectionColor = globalDrawingSettings.ObjectPartSelectionColor;
            }
        }
    }

    /// <summary>
    /// Scene props are left out while the environment is hidden, so a pick goes through them.
    /// </summary>
    public override void BuildPickingPassData(IDrawingPass pass)
    {
        cameraUser.UseCurrentCamera(this, pass);
        var exclusions = Exclusions();
        CutPlaneUser.SetupCutPlanesInModelSet(this, pass, SimpleCurrents.CurrentModelSet, exclusions);
        ModelVisualization.GenerateModelObjects(this, pass, exclusions);
        if (!ForceHideEnvironment)
            ModelVisualization.GeneratePropObjects(this, pass, exclusions);
        ShowEditingAids(pass);
    }

    public override void BuildFacePickingPassData(IDrawingPass pass, IPartInstanceDataModel part)
    {
        cameraUser.UseCurrentCamera(this, pass);
        CutPlaneUser.SetupCutPlanesInModelSet(this, pass, SimpleCurrents.CurrentModelSet, Exclusions());
        ModelVisualization.SetupModelComponents(this, pass, part);
    }

    private List<IBaseDataModel> Exclusions()
    {
        return IgnoreNodes == null ? new List<IBaseDataModel>() : new List<IBaseDataModel>(IgnoreNodes);
    }

    /// <summary>
    /// The other cameras, the lights and the animation and physics paths, as the frame's drawing
    /// settings ask for them.
    /// </summary>
    private void ShowEditingAids(IDrawingPass pass)
    {
        var settings = pass.FrameContext.DrawingSettings;
        if (settings.ShowCameras)
            cameraVisualization.ShowCameras(this, pass);
        if (settings.ShowLights)
            lightVisualization.GenerateLightObjects(this, pass);
        if (settings.ShowAnimationPath)
            animationVisualizer.ShowAnimationPaths(this, pass);
        if (settings.ShowPhysicsPath && SimpleCurrents.CurrentModelSet != null)
        {
            foreach (var model in SimpleCurrents.CurrentModelSet.Models)
                physicsPathVisualizer.ShowPhysicsPath(this, pass, model);
        }
    }

    /// <summary>
    /// While materials are being selected, a part shows in the material colour.
    /// </summary>
    private Color4F PartSelectionColor()
    {
        return selectingMode?.CurrentMode == SelectingModes.Material ? globalDrawingSettings.ObjectMaterialSelectionColor : globalDrawingSettings.ObjectPartSelectionColor;
    }
}
