/*
 * Fills a drawing pass with what is needed to render a thumbnail of the one data model held in
 * TargetThumbnailDataModel. BuildWorldPassData takes one of two routes. A camera model is shown
 * through its own camera and the current scene. Any other model gets a fixed directional light,
 * then its drawables from HandleThumbnailObject, then a camera fitted around the bounds of the
 * draw list. HandleThumbnailObject picks a case from the model's interface type: it recurses into
 * model sets, draws materials on a sphere mesh, and sends textures, decals and plates to
 * HandleTextureThumbnail, which adds a 2D quad shaped to the texture. The selection and picking
 * builders add nothing.
 */
using System;
using Daldarix.Common.Asset.Direct3DWrapper;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Project;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Low;
using Daldarix.LorbeTra.Drawing.Manage;
using Daldarix.LorbeTra.Drawing.Pass;
using Daldarix.LorbeTra.ProjectDrawing.DrawingStrategy.StrategyComponents;
using Daldarix.LorbeTra.ProjectDrawing.Interfaces;
namespace Daldarix.LorbeTra.ProjectDrawing.DrawingStrategy
{
    /// <summary>
    /// Strategy subclass used for thumbnail rendering. TargetThumbnailDataModel is read afresh on
    /// each build call, so it must be set before BuildWorldPassData or GetPostProcessingData runs.
    /// A null target matches none of the type checks in HandleThumbnailObject, so it contributes no
    /// drawables there.
    /// </summary>
    public class ThumbnailProjectDrawingStrategy : AProjectDrawingStrategy
    {
        /// <summary>
        /// Supplies the shared meshes and material used here: the thumbnail sphere for materials,
        /// and the screen quad and white material for textures.
        /// </summary>
        private readonly IToolKit toolkit;

        /// <summary>
        /// Used to initialize texture usage sets for material thumbnails, and supplies the texture
        /// asset storage for texture thumbnails.
        /// </summary>
        private readonly IDeviceAdapterContext deviceAdapterContext;

        /// <summary>
        /// Turns a user material and its rescaled texture usage set into the drawable placed on the
        /// thumbnail sphere.
        /// </summary>
        private readonly MultiLayerMaterialResolver multiLayerMaterialResolver;

        /// <summary>
        /// Only used for background models, which are handed over whole to
        /// UseBackgroundForThumbnail.
        /// </summary>
        private readonly BackgroundUser backgroundUser;

        /// <summary>
        /// Only used on the camera-thumbnail route, where it sets up the pass from the camera
        /// model.
        /// </summary>
        private readonly CameraUser cameraUser;

        private readonly IEnvironmentMapPassGenerator environmentMapPassGenerator;

        /// <summary>
        /// Its runtime type decides the route in BuildWorldPassData, the field of view and clear
        /// colour in SetupCameraForThumbnail, and the result of GetPostProcessingData.
        /// </summary>
        public IBaseDataModel TargetThumbnailDataModel { get; set; }

        /// <summary>
        /// The shared drawing helpers go to the base class. The rest are kept in fields, and none
        /// is checked for null here.
        /// </summary>
        public ThumbnailProjectDrawingStrategy(ModelVisualization modelVisualization, IProjectDocumentContextProvider documentContextProvider, IToolKit toolkit, IDeviceAdapterContext deviceAdapterContext, MultiLayerMaterialResolver multiLayerMaterialResolver, BackgroundUser backgroundUser, CameraUser cameraUser, SceneUser sceneUser, LightUser lightUser, IEnvironmentMapPassGenerator environmentMapPassGenerator, ModelSceneIDMapping modelSceneIDMapping, ModelGroundShadowIDMapping modelGroundShadowIDMapping, CutPlaneUser cutPlaneUser) : base(documentContextProvider, sceneUser, lightUser, modelVisualization, modelSceneIDMapping, modelGroundShadowIDMapping, cutPlaneUser)
        {
            this.environmentMapPassGenerator = environmentMapPassGenerator;
            this.cameraUser = cameraUser;
            this.backgroundUser = backgroundUser;
            this.multiLayerMaterialResolver = multiLayerMaterialResolver;
            this.deviceAdapterContext = deviceAdapterContext;
            this.toolkit = toolkit;
        }

        /// <summary>
        /// When true, model instances, part instances and model sets are drawn with a plain white
        /// matte override and an empty texture set. The previous override is restored once their
        /// drawables are added.
        /// </summary>
        public bool WipeMaterialsOnModels
        {
            get;
            set;
        }

        public override void BuildWorldPassData(IDrawingPass pass, int worldPassIndex)
        {
            // A camera model skips the fixed light and framing below and is shown from its own
            // view with the whole current scene.
            if (TargetThumbnailDataModel is ICameraDataModel)
            {
                HandleCameraThumbnail(pass, TargetThumbnailDataModel as ICameraDataModel);
            }
            else
            {
                // This clear colour can be replaced later in the same call. HandleTextureThumbnail
                // sets black, and SetupCameraForThumbnail, which runs last, sets grey for material
                // models.
                pass.DrawingTarget.ClearColor = new Color4(10, 10, 10, 0);
                pass.DrawingState.BlockCulling = true;
                pass.DrawingState.ShowAllHiddenObjects = true;
                // The light direction is normalized before use, so only the ratio of the three
                // literal components matters.
                pass.DrawingLighting.CreateDirectionalLight(new Float3(-0.383f, 0.606f, -0.6965f).Normalize(), new Float4(0.25f, 0.25f, 0.25f, 0.5f), null);
                pass.DrawingLighting.LightSetGuid = Guid.Empty;
                // Scene lighting is requested after the fixed light is created, so both are set up
                // on the pass.
                SceneUser.UseCurrentSceneLightingOnly(this, pass);
                // Drawables must be added before SetupCameraForThumbnail runs, because it frames
                // the bounding sphere of whatever is already in the draw list.
                HandleThumbnailObject(pass, TargetThumbnailDataModel);
                SetupCameraForThumbnail(pass);
            }
        }

        /// <summary>
        /// Places a perspective camera on the (1,1,-1) diagonal, looking at the centre of the draw
        /// list's bounding sphere. The distance is 2.3 radii, and the near and far planes sit 1.1
        /// radii before and behind the centre. For radius 1, the eye is 2.3 from the centre, near
        /// is 1.2 and far is 3.4, so the whole sphere lies between the planes.
        /// </summary>
        private void SetupCameraForThumbnail(IDrawingPass pass)
        {
            BoundingSphere boundingSphere = pass.DrawList.GenerateOverallBoundingSphere();
            // scale is the eye's distance from the sphere centre, because the direction it
            // multiplies is normalized first.
            float scale = boundingSphere.Radius * 2.3f;
            Float3 eyePosition = Float3.Normalize(new Float3(1, 1, -1)).Scale(scale) + boundingSphere.Center;
            pass.DrawingCamera.ViewFrustum.ViewMatrix = Matrix34.LookAtView(eyePosition, boundingSphere.Center, Float3.YAxis);
            pass.DrawingCamera.ViewFrustum.CameraType = CameraTypes.Perspective;
            // An aspect ratio of 1 gives a square thumbnail view.
            pass.DrawingCamera.ViewFrustum.AspectRatio = 1f;
            // With the eye 2.3 radii away, this works out to 1.2 × radius. It drops below 0.001
            // only when the radius is under about 0.00083, for example an empty or zero-size
            // bounds.
            pass.DrawingCamera.ViewFrustum.NearPlane = Float3.Distance(eyePosition, boundingSphere.Center) - boundingSphere.Radius * 1.1f;

            // The camera-type test always passes here, since the type was set to Perspective a few
            // lines above.
            if (pass.DrawingCamera.ViewFrustum.NearPlane < 0.001f && pass.DrawingCamera.ViewFrustum.CameraType == CameraTypes.Perspective)
            {
                pass.DrawingCamera.ViewFrustum.NearPlane = 0.001f;
            }

            pass.DrawingCamera.ViewFrustum.FarPlane = Float3.Distance(eyePosition, boundingSphere.Center) + boundingSphere.Radius * 1.1f;

            // Material thumbnails use the smaller of the two vertical field-of-view values, so the
            // sphere fills more of the frame. They also get a grey clear colour, which overrides
            // the one set in BuildWorldPassData, and forced transparency modulation.
            if (TargetThumbnailDataModel is IInventoryMaterialDataModel)
            {
                pass.DrawingState.ForceTransparencyModulation = true;
                pass.DrawingCamera.ViewFrustum.PerspectiveVFov = 0.5497787f;
                pass.DrawingTarget.ClearColor = new Color4(128, 128, 128, 0);
            }
            else
            {
                pass.DrawingCamera.ViewFrustum.PerspectiveVFov = 0.6597344f;
            }
        }

        /// <summary>
        /// Camera models take their post-processing from their own camera settings. Every other
        /// model uses the base class default.
        /// </summary>
        public override PostProcessingData GetPostProcessingData()
        {
            if (TargetThumbnailDataModel is ICameraDataModel)
            {
                return GetPostProcessingDataHelper(TargetThumbnailDataModel as ICameraDataModel);
            }

            return base.GetPostProcessingData();
        }

        /// <summary>
        /// No selection pass is requested for thumbnails. The selection, picking and face-picking
        /// builders below are left empty to match.
        /// </summary>
        public override bool IsSelectionPassRequired()
        {
            return false;
        }

        public override void BuildSelectionPassData(IDrawingPass pass)
        {
        }

        public override void BuildPickingPassData(IDrawingPass pass)
        {
        }

/// <summary>
/// Picks a case by interface type, and the first match wins if a model implements several. Types
/// not listed here, and null, add nothing. The model and model-set cases may nest through
/// recursion, so the material override is saved and restored around each level.
/// </summary>
private void HandleThumbnailObject(IDrawingPass drawingPass, IBaseDataModel dataModel)
        {
            if (dataModel is IModelInstanceDataModel || dataModel is IPartInstanceDataModel || dataModel is IInventoryPartDataModel)
            {
                // The current override is saved before it may be replaced. With wiping on, a model
                // set saves the original and sets white. Each member then saves white and restores
                // white, and the set finally restores the original.
                UserMaterial materialOverride = drawingPass.DrawingState.MaterialOverride;

                TextureSet materialOverrideTextureSet = drawingPass.DrawingState.MaterialOverrideTextureSet;

                if (WipeMaterialsOnModels)
                {
                    MatteMaterial whiteMatteMaterial = new MatteMaterial
                    {
                        DiffuseColor = Color3F.White
                    };

                    drawingPass.DrawingState.MaterialOverride = whiteMatteMaterial;
                    // The empty texture set goes with the white matte, so no textures from the
                    // override slot remain in use.
                    drawingPass.DrawingState.MaterialOverrideTextureSet = new TextureSet();
                }

                if (dataModel is IModelInstanceDataModel)
                {
                    // A model instance is set up in one call.
                    ModelVisualization.SetupModelComponents(this, drawingPass, dataModel);
                }
                else if (dataModel is IPartInstanceDataModel)
                {
                    // A part instance is set up as itself plus every child part found recursively,
                    // one call each.
                    foreach (IPartInstanceDataModel item in (dataModel as IPartInstanceDataModel).FindAllRecursiveChildPartsAndSelf())
                    {
                        ModelVisualization.SetupModelComponents(this, drawingPass, item);
                    }
                }

                // Restoring here keeps the white override from leaking into drawables added later
                // to the same pass.
                if (WipeMaterialsOnModels)
                {
                    drawingPass.DrawingState.MaterialOverride = materialOverride;
                    drawingPass.DrawingState.MaterialOverrideTextureSet = materialOverrideTextureSet;
                }
            }
            else if (dataModel is IModelSetDataModel)
            {
                // A model set saves and may replace the override in the same way, so the whole set
                // is drawn with one material state.
                UserMaterial materialOverride = drawingPass.DrawingState.MaterialOverride;
                TextureSet materialOverrideTextureSet = drawingPass.DrawingState.MaterialOverrideTextureSet;

                if (WipeMaterialsOnModels)
                {
                    MatteMaterial whiteMatteMaterial = new MatteMaterial
                    {
                        DiffuseColor = Color3F.White
                    };
                    drawingPass.DrawingState.MaterialOverride = whiteMatteMaterial;
                    drawingPass.DrawingState.MaterialOverrideTextureSet = new TextureSet();
                }

                // Each member goes back through this method and lands in the model-instance case
                // above.
                foreach (IModelInstanceDataModel model in (dataModel as IModelSetDataModel).Models)
                {
                    HandleThumbnailObject(drawingPass, model);
                }

                if (WipeMaterialsOnModels)
                {
                    drawingPass.DrawingState.MaterialOverride = materialOverride;
                    drawingPass.DrawingState.MaterialOverrideTextureSet = materialOverrideTextureSet;
                }
            }
            else
            {
                if (dataModel is IInventoryMaterialDataModel)
                {
                    IInventoryMaterialDataModel itm = dataModel as IInventoryMaterialDataModel;
                    // Textures are fetched through the project helpers service from the document
                    // context, then bound to the device in a fresh usage set. Only this copy's
                    // tiling is changed below.
                    IProjectHelpers service = DocumentContext.GetService<IProjectHelpers>();
                    TextureSet matTextures = service.GetTexturesFromMaterial(itm);
                    TextureUsageSet textureUsageSet = new TextureUsageSet();
                    textureUsageSet.InitializeFrom(matTextures, deviceAdapterContext);
                    if (textureUsageSet.DiffuseSurfaceMap != null && textureUsageSet.DiffuseSurfaceMap.TextureOperations != null)
                    {
                        // Each tiling factor is divided by the mean of TileS and TileT, so the
                        // larger of the two lands near 1 on the fixed-size sphere. The mean is
                        // taken once, before either factor changes, so both use the same value. For
                        // example, TileS=4 and TileT=2 give a mean of 3, so TileS becomes about
                        // 1.333 and TileT about 0.667. If both
                        // factors are 0, the float division gives NaN rather than throwing.
                        float mean = textureUsageSet.DiffuseSurfaceMap.TextureOperations.TileS * 0.5f + textureUsageSet.DiffuseSurfaceMap.TextureOperations.TileT * 0.5f;
                        textureUsageSet.DiffuseSurfaceMap.TextureOperations.TileS /= mean;
                        textureUsageSet.DiffuseSurfaceMap.TextureOperations.TileT /= mean;
                    }

                    // This and every following block repeat the diffuse rescaling for another map.
                    // Each map uses its own mean, so maps with different tiling each keep their
                    // own S to T ratio.
                    if (textureUsageSet.SpecularSurfaceMap != null && textureUsageSet.SpecularSurfaceMap.TextureOperations != null)
                    {
                        float mean = textureUsageSet.SpecularSurfaceMap.TextureOperations.TileS * 0.5f + textureUsageSet.SpecularSurfaceMap.TextureOperations.TileT * 0.5f;
                        textureUsageSet.SpecularSurfaceMap.TextureOperations.TileS /= mean;
                        textureUsageSet.SpecularSurfaceMap.TextureOperations.TileT /= mean;
                    }

                    if (textureUsageSet.BumpMap != null && textureUsageSet.BumpMap.TextureOperations != null)
                    {
                        float mean = textureUsageSet.BumpMap.TextureOperations.TileS * 0.5f + textureUsageSet.BumpMap.TextureOperations.TileT * 0.5f;
                        textureUsageSet.BumpMap.TextureOperations.TileS /= mean;
                        textureUsageSet.BumpMap.TextureOperations.TileT /= mean;
                    }

                    if (textureUsageSet.TransparencyMap != null && textureUsageSet.TransparencyMap.TextureOperations != null)
                    {
                        float mean = textureUsageSet.TransparencyMap.TextureOperations.TileS * 0.5f + textureUsageSet.TransparencyMap.TextureOperations.TileT * 0.5f;
                        textureUsageSet.TransparencyMap.TextureOperations.TileS /= mean;
                        textureUsageSet.TransparencyMap.TextureOperations.TileT /= mean;
                    }

                    if (textureUsageSet.AnisotropicMap != null && textureUsageSet.AnisotropicMap.TextureOperations != null)
                    {
                        float mean = textureUsageSet.AnisotropicMap.TextureOperations.TileS * 0.5f + textureUsageSet.AnisotropicMap.TextureOperations.TileT * 0.5f;
                        textureUsageSet.AnisotropicMap.TextureOperations.TileS /= mean;
                        textureUsageSet.AnisotropicMap.TextureOperations.TileT /= mean;
                    }

                    if (textureUsageSet.AnisotropicRotationMap != null && textureUsageSet.AnisotropicRotationMap.TextureOperations != null)
                    {
                        float mean = textureUsageSet.AnisotropicRotationMap.TextureOperations.TileS * 0.5f + textureUsageSet.AnisotropicRotationMap.TextureOperations.TileT * 0.5f;
                        textureUsageSet.AnisotropicRotationMap.TextureOperations.TileS /= mean;
                        textureUsageSet.AnisotropicRotationMap.TextureOperations.TileT /= mean;
                    }

                    if (textureUsageSet.FlakeColorMap != null && textureUsageSet.FlakeColorMap.TextureOperations != null)
                    {
                        float mean = textureUsageSet.FlakeColorMap.TextureOperations.TileS * 0.5f + textureUsageSet.FlakeColorMap.TextureOperations.TileT * 0.5f;
                        textureUsageSet.FlakeColorMap.TextureOperations.TileS /= mean;
                        textureUsageSet.FlakeColorMap.TextureOperations.TileT /= mean;
                    }

                    if (textureUsageSet.FlakeCoverageMap != null && textureUsageSet.FlakeCoverageMap.TextureOperations != null)
                    {
                        float mean = textureUsageSet.FlakeCoverageMap.TextureOperations.TileS * 0.5f + textureUsageSet.FlakeCoverageMap.TextureOperations.TileT * 0.5f;
                        textureUsageSet.FlakeCoverageMap.TextureOperations.TileS /= mean;
                        textureUsageSet.FlakeCoverageMap.TextureOperations.TileT /= mean;
                    }

                    if (textureUsageSet.FlakeRoughnessMap != null && textureUsageSet.FlakeRoughnessMap.TextureOperations != null)
                    {
                        float mean = textureUsageSet.FlakeRoughnessMap.TextureOperations.TileS * 0.5f + textureUsageSet.FlakeRoughnessMap.TextureOperations.TileT * 0.5f;
                        textureUsageSet.FlakeRoughnessMap.TextureOperations.TileS /= mean;
                        textureUsageSet.FlakeRoughnessMap.TextureOperations.TileT /= mean;
                    }

                    if (textureUsageSet.FlakeSizeMap != null && textureUsageSet.FlakeSizeMap.TextureOperations != null)
                    {
                        float mean = textureUsageSet.FlakeSizeMap.TextureOperations.TileS * 0.5f + textureUsageSet.FlakeSizeMap.TextureOperations.TileT * 0.5f;
                        textureUsageSet.FlakeSizeMap.TextureOperations.TileS /= mean;
                        textureUsageSet.FlakeSizeMap.TextureOperations.TileT /= mean;
                    }

                    if (textureUsageSet.FlipFlopAmountMap != null && textureUsageSet.FlipFlopAmountMap.TextureOperations != null)
                    {
                        float mean = textureUsageSet.FlipFlopAmountMap.TextureOperations.TileS * 0.5f + textureUsageSet.FlipFlopAmountMap.TextureOperations.TileT * 0.5f;
                        textureUsageSet.FlipFlopAmountMap.TextureOperations.TileS /= mean;
                        textureUsageSet.FlipFlopAmountMap.TextureOperations.TileT /= mean;
                    }

                    if (textureUsageSet.FlipFlopColorMap != null && textureUsageSet.FlipFlopColorMap.TextureOperations != null)
                    {
                        float mean = textureUsageSet.FlipFlopColorMap.TextureOperations.TileS * 0.5f + textureUsageSet.FlipFlopColorMap.TextureOperations.TileT * 0.5f;
                        textureUsageSet.FlipFlopColorMap.TextureOperations.TileS /= mean;
                        textureUsageSet.FlipFlopColorMap.TextureOperations.TileT /= mean;
                    }

                    if (textureUsageSet.ClearCoatMap != null && textureUsageSet.ClearCoatMap.TextureOperations != null)
                    {
                        float mean = textureUsageSet.ClearCoatMap.TextureOperations.TileS * 0.5f + textureUsageSet.ClearCoatMap.TextureOperations.TileT * 0.5f;
                        textureUsageSet.ClearCoatMap.TextureOperations.TileS /= mean;
                        textureUsageSet.ClearCoatMap.TextureOperations.TileT /= mean;
                    }

                    if (textureUsageSet.ClearCoatRoughnessMap != null && textureUsageSet.ClearCoatRoughnessMap.TextureOperations != null)
                    {
                        float mean = textureUsageSet.ClearCoatRoughnessMap.TextureOperations.TileS * 0.5f + textureUsageSet.ClearCoatRoughnessMap.TextureOperations.TileT * 0.5f;
                        textureUsageSet.ClearCoatRoughnessMap.TextureOperations.TileS /= mean;
                        textureUsageSet.ClearCoatRoughnessMap.TextureOperations.TileT /= mean;
                    }

                    if (textureUsageSet.ClearCoatNormalMap != null && textureUsageSet.ClearCoatNormalMap.TextureOperations != null)
                    {
                        float mean = textureUsageSet.ClearCoatNormalMap.TextureOperations.TileS * 0.5f + textureUsageSet.ClearCoatNormalMap.TextureOperations.TileT * 0.5f;
                        textureUsageSet.ClearCoatNormalMap.TextureOperations.TileS /= mean;
                        textureUsageSet.ClearCoatNormalMap.TextureOperations.TileT /= mean;
                    }

                    if (textureUsageSet.EmissiveMap != null && textureUsageSet.EmissiveMap.TextureOperations != null)
                    {
                        float mean = textureUsageSet.EmissiveMap.TextureOperations.TileS * 0.5f + textureUsageSet.EmissiveMap.TextureOperations.TileT * 0.5f;
                        textureUsageSet.EmissiveMap.TextureOperations.TileS /= mean;
                        textureUsageSet.EmissiveMap.TextureOperations.TileT /= mean;
                    }

                    // A material model without a material still shows a sphere, drawn with a
                    // default matte material.
                    UserMaterial userMaterial = itm.Material;
                    if (userMaterial == null)
                    {
                        userMaterial = new MatteMaterial();
                    }

                    // The rescaled usage set goes both to the resolver and to the draw list. The
                    // sphere uses an identity transform, so it sits at the origin for the camera
                    // framing to find.
                    drawingPass.DrawList.AddDrawable(multiLayerMaterialResolver.ResolveMultiLayerMaterial(this, drawingPass, userMaterial, textureUsageSet), toolkit.ThumbnailSphere, Matrix34.Identity, null, textureUsageSet);
                }
                else if (dataModel is IDecalDataModel)
                {
                    // A decal uses its texture, with the decal's own texture operations combined
                    // on top. A decal with no texture adds nothing.
                    IDecalDataModel decal = dataModel as IDecalDataModel;
                    IInventoryTextureDataModel texture = decal.Texture;
                    if (texture != null)
                    {
                        HandleTextureThumbnail(drawingPass, texture, decal.TextureOperations);
                    }
                }
                else if (dataModel is IInventoryTextureDataModel)
                {
                    // A plain texture has no override, so its own texture operations are used
                    // unchanged.
                    HandleTextureThumbnail(drawingPass, dataModel as IInventoryTextureDataModel, null);
                }
                else if (dataModel is IBackgroundPlateDataModel)
                {
                    // Background plates follow the same pattern as decals: use the texture with
                    // the plate's operations, and skip if there is no texture.
                    IInventoryTextureDataModel texture = (dataModel as IBackgroundPlateDataModel).Texture;
                    if (texture != null)
                    {
                        HandleTextureThumbnail(drawingPass, texture, (dataModel as IBackgroundPlateDataModel).TextureOperations);
                    }
                }
                else if (dataModel is IForegroundPlateDataModel)
                {
                    // Foreground plates follow the same pattern.
                    IInventoryTextureDataModel texture = (dataModel as IForegroundPlateDataModel).Texture;
                    if (texture != null)
                    {
                        HandleTextureThumbnail(drawingPass, texture, (dataModel as IForegroundPlateDataModel).TextureOperations);
                    }
                }
                else if (dataModel is IBackgroundDataModel)
                {
                    // Backgrounds are delegated entirely to the background helper.
                    backgroundUser.UseBackgroundForThumbnail(this, drawingPass, dataModel as IBackgroundDataModel);
                }
            }
        }
        /// <summary>
        /// Draws a texture flat on a screen quad in the two-dimensional sub-list. With no override
        /// the texture's own operations are used. Otherwise they are combined with the override.
        /// </summary>
        private void HandleTextureThumbnail(IDrawingPass drawingPass, IInventoryTextureDataModel itn, TextureOperations operationsOverride)
        {
            TextureUsageSet textureUsageSet = new TextureUsageSet();
            TextureOperations textureOperations;
            if (operationsOverride == null)
            {
                textureOperations = itn.TextureOperations;
            }
            else
            {
                textureOperations = TextureOperations.CombineTextureOperations(itn.TextureOperations, operationsOverride);
            }

            // Black replaces the clear colour set earlier in BuildWorldPassData.
            // SetupCameraForThumbnail only changes the clear colour for material models, so black
            // stays for textures.
            drawingPass.DrawingTarget.ClearColor = Color4.Black;
            // The as cast yields null when the asset is not a texture wrapper. The aspect ratio
            // below then stays at 1.
            ITextureWrapper textureWrapper = AssetAccessor.GetAsset(itn) as ITextureWrapper;
            textureUsageSet.DiffuseSurfaceMap = new AssetTextureWrapperUsage(deviceAdapterContext.TextureAssetStorage);
            (textureUsageSet.DiffuseSurfaceMap as IAssetTextureWrapperUsage).Initialize(textureWrapper, textureOperations, itn.TextureSettings);
            // The white material and the screen quad come from the toolkit. The texture reaches
            // the quad only through the usage set.
            Drawable drawable = new Drawable();
            drawable.Material = toolkit.WhiteMaterial;
            drawable.MeshWrapper = toolkit.ScreenQuad;
            drawable.TextureUsageSet = textureUsageSet;
            float aspectRatio = 1f;
            if (textureWrapper != null && textureWrapper.IsUsableTexture())
            {
                Int2 resolution = textureWrapper.Resolution;
                // aspectRatio is width over height. An unusable or missing texture
                // leaves it at 1, which gives a square quad.
                aspectRatio = (float)resolution.x / (float)resolution.y;
            }

            // Only one axis is scaled. For a square image, aspectRatio is 1 and the else branch
            // sets a.X to 1, which leaves the identity unchanged.
            Matrix34 worldMatrix = Matrix34.Identity;
            // The quad is shrunk on its shorter side so the texture keeps its proportions inside
            // the square thumbnail. A 200x100 image gives aspectRatio 2, so Y is scaled to 0.5. A 100x200
            // image gives aspectRatio 0.5, so X is scaled to 0.5.
            if (aspectRatio > 1f)
            {
                worldMatrix.b.Y = 1f / aspectRatio;
            }
            else
            {
                worldMatrix.a.X = aspectRatio;
            }

            drawable.WorldMatrix = worldMatrix;
            // The quad goes into the two-dimensional sub-list rather than being placed in the 3D
            // scene.
            drawingPass.DrawList.AddDrawable(drawable, null, DrawableSubListCategories.TwoDimensional);
        }

        /// <summary>
        /// The camera model is applied first, then the current scene, then the model and prop
        /// objects, so the thumbnail shows the scene from that camera.
        /// </summary>
        private void HandleCameraThumbnail(IDrawingPass pass, ICameraDataModel dataModel)
        {
            cameraUser.UseCamera(this, pass, dataModel);
            SceneUser.UseCurrentScene(this, pass, true);
            ModelVisualization.GenerateModelObjects(this, pass, null);
            ModelVisualization.GeneratePropObjects(this, pass, null);
        }

        public override void BuildFacePickingPassData(IDrawingPass pass, IPartInstanceDataModel part)
        {
        }
    }
}
