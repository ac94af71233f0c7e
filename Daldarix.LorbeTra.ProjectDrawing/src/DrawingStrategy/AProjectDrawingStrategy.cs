/*
 * Base class for drawing strategies that fill drawing passes by combining shared scene, lighting,
 * cut-plane and model-visualization components; derived classes supply the world, selection and
 * picking passes. The constructor stores the components and subscribes to document-context
 * changes. Each change caches the context and its data provider, then calls the
 * DocumentInitialized hook so subclasses can fetch their own services. Initialize must be called
 * with the currents, selection and asset accessor before any builder that reads SimpleCurrents,
 * such as GetPostProcessingData or BuildPlanarReflectionPassData. The default environment, shadow
 * and reflection builders differ only in which components they run and whether they limit objects
 * to a selection.
 */
using System.Collections.Generic;
using Daldarix.Common.Asset.Direct3DWrapper;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.TransformHierarchy;
using Daldarix.Common.Graphics;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.LorbeTra.Drawing;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.ProjectDrawing.DrawingStrategy.StrategyComponents;
using Daldarix.LorbeTra.ProjectDrawing.Interfaces;
using Color4 = Daldarix.Common.Base.Types.Color4;
using Color4F = Daldarix.Common.Base.Types.Color4F;

namespace Daldarix.LorbeTra.ProjectDrawing.DrawingStrategy;

public abstract partial class AProjectDrawingStrategy : IProjectDrawingStrategy
{
    public IDocumentBaseContext DocumentContext { get; private set; }
    public IDataProvider DataProvider { get; private set; }
    public ISimpleCurrents SimpleCurrents { get; set; }
    public IEnumerable<IBaseDataModel> Selection { get; set; }
    public IAssetAccessor AssetAccessor { get; set; }
    public QueueFrameType FrameType { get; set; }
    public bool ForceHideEnvironment { get; set; }
    public float MotionBlurSampleTime { get; set; }
    public bool EnableMotionBlur { get; set; }
    public bool EnableStereoVisualization { get; set; }
    public bool EnableSphericalPerspectiveProjection { get; set; }

    protected IProjectDocumentContextProvider DocumentContextProvider { get; }
    protected SceneUser SceneUser { get; }
    protected LightUser LightUser { get; }
    protected CutPlaneUser CutPlaneUser { get; }
    protected ModelVisualization ModelVisualization { get; }
    protected ModelSceneIDMapping ModelSceneIDMapping { get; }
    protected ModelGroundShadowIDMapping ModelGroundShadowIDMapping { get; }

    protected AProjectDrawingStrategy(
        IProjectDocumentContextProvider documentContextProvider,
        SceneUser sceneUser,
        LightUser lightUser,
        ModelVisualization modelVisualization,
        ModelSceneIDMapping modelSceneIDMapping,
        ModelGroundShadowIDMapping modelGroundShadowIDMapping,
        CutPlaneUser cutPlaneUser
    )
    {
        DocumentContextProvider = documentContextProvider;
        ModelGroundShadowIDMapping = modelGroundShadowIDMapping;
        CutPlaneUser = cutPlaneUser;
        ModelSceneIDMapping = modelSceneIDMapping;
        ModelVisualization = modelVisualization;
        LightUser = lightUser;
        SceneUser = sceneUser;

        // Subscribing first and then running the handler directly means a strategy built after the
        // context already exists is set up at once instead of waiting for the next change. The
        // direct call passes a null sender.
        documentContextProvider.DocumentContextChanged += DocumentContextProviderDocumentContextChanged;
        if (documentContextProvider.DocumentContext != null)
        {
            // The virtual DocumentInitialized runs here, inside the base constructor, so an
            // override must not rely on fields that the derived constructor has not yet assigned.
            DocumentContextProviderDocumentContextChanged(null, System.EventArgs.Empty);
        }
    }

    private void DocumentContextProviderDocumentContextChanged(object sender, System.EventArgs e)
    {
        DocumentContext = DocumentContextProvider.DocumentContext;
        DataProvider = DocumentContextProvider.DocumentContext.GetService<IDataProvider>();

        DocumentInitialized();
    }

    /// <summary>
    /// Hook called after DocumentContext and DataProvider have been refreshed; the base version
    /// does nothing.
    /// </summary>
    protected virtual void DocumentInitialized()
    {
    }

    public void Initialize(ISimpleCurrents currents, IEnumerable<IBaseDataModel> selections, IAssetAccessor assetAccessor)
    {
        SimpleCurrents = currents;
        Selection = selections;
        AssetAccessor = assetAccessor;
    }

    /// <summary>
    /// Sets how many world passes a frame uses; BuildWorldPassData gets the index of the pass, and
    /// the default is a single pass.
    /// </summary>
    public virtual int GetWorldPassCount()
    {
        return 1;
    }

    public virtual PostProcessingData GetPostProcessingData()
    {
        return GetPostProcessingDataHelper(SimpleCurrents.CurrentCamera);
    }

    /// <summary>
    /// A null result means no post-processing: there is no camera, or its type is None.
    /// </summary>
    protected PostProcessingData GetPostProcessingDataHelper(ICameraDataModel cam)
    {
        if (cam == null || cam.PostProcessingType == PostProcessingType.None)
        {
            return null;
        }

        var postData = new PostProcessingData
        {
            Gamma = cam.GammaCorrection,
            Brightness = cam.OutputBrightness,
            PostType = cam.PostProcessingType,
            CameraFocalLength = cam.GetFocalLength(),
        };

        // The background-masked white balance is used only when the camera has backplate
        // tonemapping on; otherwise it falls back to plain white balance.
        if (postData.PostType == PostProcessingType.WhiteBalanceBackgroundMasked && !cam.BackplateTonemappingEnabled)
        {
            postData.PostType = PostProcessingType.WhiteBalance;
        }

        if (cam.PostProcessingData != null)
        {
            // The value comes from Clone() cast with "as", so CameraPostData stays null if the
            // clone is not a CameraPostprocessingData.
            postData.CameraPostData = cam.PostProcessingData.Clone() as CameraPostprocessingData;
        }

        return postData;
    }

    /// <summary>
    /// The environment pass gets the scene, the current lighting and the prop objects; the null
    /// selection means props are not limited to particular models.
    /// </summary>
    public virtual void BuildEnvironmentPassData(IDrawingPass pass, System.Guid environmentID)
    {
        SceneUser.UseCurrentScene(this, pass, false);
        LightUser.UseCurrentLighting(this, pass);
        ModelVisualization.GeneratePropObjects(this, pass, null);
    }

    /// <summary>
    /// Rebuilds the environment around a single model found by its scene ID; an unknown ID leaves
    /// the pass untouched.
    /// </summary>
    public virtual void BuildLocalLightingEnvironmentPassData(IDrawingPass pass, System.Guid environmentID)
    {
        ModelSceneIDMapping.ModelSceneIDEntry entry = ModelSceneIDMapping.FindEntryByID(environmentID);
        if (entry == null)
        {
            return;
        }

        // A one-item selection limits both the model objects and the props to the model that owns
        // this local environment.
        List<IBaseDataModel> selection = new List<IBaseDataModel>
        {
            entry.Model
        };

        SceneUser.UseCurrentScene(this, pass, false);
        LightUser.UseCurrentLighting(this, pass);
        ModelVisualization.GenerateModelObjects(this, pass, selection);
        ModelVisualization.GeneratePropObjects(this, pass, selection);
    }

    /// <summary>
    /// Shadow passes get only model objects, with no scene or lighting setup.
    /// </summary>
    public virtual void BuildShadowPassData(IDrawingPass pass, System.Guid lightID)
    {
        ModelVisualization.GenerateModelObjects(this, pass, null);
    }

    public virtual void BuildPlanarReflectionPassData(IDrawingPass pass, System.Guid planarReflectorID)
    {
        SceneUser.UseCurrentScene(this, pass, false);
        LightUser.UseCurrentLighting(this, pass);
        // Cut planes come from the current model set, so Initialize must have supplied
        // SimpleCurrents before this pass is built.
        CutPlaneUser.SetupCutPlanesInModelSet(this, pass, SimpleCurrents.CurrentModelSet, null);

        ModelVisualization.GeneratePropObjects(this, pass, null);
        ModelVisualization.GenerateModelObjects(this, pass, null);
    }

    public void SetupMotionBlur(ICameraDataModel dataModel, int accumulationFrame)
    {
        EnableMotionBlur = dataModel.EnableMotionBlur;

        float shutterTime = dataModel.MotionBlurShutterTime;
        // The sample time is a negative fraction of the shutter time, so samples are taken back in
        // time from the frame. For example, if the sequence gives 0.5 and the shutter time is
        // 0.02, the result is -0.01.
        MotionBlurSampleTime = -Drawing.Low.SamplingPatterns.StratifiedLinearSequence(accumulationFrame) * shutterTime;
    }

    public virtual void BuildEnvironmentShadowPassData(IDrawingPass drawingPass, System.Guid shadowGuid)
    {
        // Ground-shadow passes are tied to a model through their shadow ID; an unknown ID builds
        // nothing.
        ModelGroundShadowIDMapping.ModelGroundShadowIDEntry entry = ModelGroundShadowIDMapping.FindEntryByID(shadowGuid);
        if (entry == null)
        {
            return;
        }

        ModelVisualization.SetupModelForEnvironmentShadows(this, drawingPass, entry.Model, shadowGuid);
    }

    public abstract void BuildWorldPassData(IDrawingPass pass, int worldPassIndex);
    public abstract bool IsSelectionPassRequired();
    public abstract void BuildSelectionPassData(IDrawingPass pass);
    public abstract void BuildPickingPassData(IDrawingPass pass);
    public abstract void BuildFacePickingPassData(IDrawingPass pass, IPartInstanceDataModel part); 

    /// <summary>
    /// By default no manipulator objects are added.
    /// </summary>
    public virtual void BuildManipulatorPassData(IDrawingPass pass)
    {
    }
}
