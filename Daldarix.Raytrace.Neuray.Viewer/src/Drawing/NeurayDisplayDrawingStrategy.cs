/*
 * Builds the draw lists for a viewport that shows images made by a separate renderer and held in
 * INeurayRenderTargets, rather than drawing scene geometry itself. The world pass draws those
 * images as screen quads through a post-process material. It picks a copy or lat-lon-to-projection
 * filter and a layout for each stereo mode, then adds the camera, selected cut planes, extension
 * content and an optional watermark. The selection pass draws selected models, materials, lights,
 * cameras, parts, decals and cut planes for highlighting. DocumentInitialized and
 * AssignNeurayTargets must have run before the world pass, which uses their fields without null
 * checks.
 */
using Daldarix.Common.Asset.Direct3DWrapper;
using Daldarix.LocalizationResources;
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.Graphics.Material;
using static Daldarix.Common.Graphics.Material.MaterialDescription;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.LorbeTra.Drawing.Base;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Low;
using Daldarix.LorbeTra.Drawing.Manage;
using Daldarix.LorbeTra.Drawing.Pass;
using Daldarix.LorbeTra.ProjectDrawing.DrawingStrategy;
using Daldarix.LorbeTra.ProjectDrawing.DrawingStrategy.StrategyComponents;
using Daldarix.LorbeTra.ProjectDrawing.Interfaces;
using System;
using System.Drawing;
using System.Linq;
using Daldarix.Raytrace.Neuray.Viewer.Interfaces;
using Daldarix.Raytrace.Neuray.Viewer.Properties;
using Point = Daldarix.Common.Base.Types.Float3;
using Asset = Daldarix.Common.Asset.Asset;
using TextureOperations = Daldarix.Common.Graphics.Direct3DWrapper.TextureOperations;
using TextureSettings = Daldarix.Common.Graphics.Direct3DWrapper.TextureSettings;

namespace Daldarix.Raytrace.Neuray.Viewer.Drawing {
    /// <summary>
    /// Most pass builders inherited from AProjectDrawingStrategy are left empty here, because the
    /// scene image comes from the assigned render targets and only display, overlay and selection
    /// passes are built.
    /// </summary>
    public class NeurayDisplayDrawingStrategy : AProjectDrawingStrategy, INeurayDisplayDrawingStrategy {
        #region Fields
        private readonly IToolKit toolkit;
        private readonly LightVisualization lightVisualization;
        private readonly CameraUser cameraUser;
        private readonly IGlobalDrawingSettings globalDrawingSettings;
        private readonly CameraVisualization cameraVisualization;
        private readonly BackgroundUser backgroundUser;
        private readonly INeurayDrawingToolkit neurayDrawingToolkit;
        private readonly DecalUser decalUser;
        private readonly CutPlaneVisualizer cutPlaneVisualizer;

        /// <summary>
        /// Resolved from the document context in DocumentInitialized and null until then;
        /// BuildWorldPassData iterates its Extensions every frame.
        /// </summary>
        private IViewportDrawingExtensionManager extensionManager;
        /// <summary>
        /// Null until AssignNeurayTargets is called; the world pass reads index 0, taking layer 0
        /// as the main image and layer 1, when GetLayerCount(0) exceeds one, as the second stereo
        /// image.
        /// </summary>
        private INeurayRenderTargets neurayTextures;
        /// <summary>
        /// Resolved in DocumentInitialized; its CurrentMode decides how selected parts and decals
        /// are highlighted.
        /// </summary>
        private ISelectingMode selectingMode;
        
        #endregion Fields

        #region Constructor
        public NeurayDisplayDrawingStrategy(IProjectDocumentContextProvider documentContextProvider, 
            SceneUser sceneUser, 
            LightUser lightUser, 
            ModelVisualization modelVisualization,
            ModelSceneIDMapping modelSceneIDMapping,
            ModelGroundShadowIDMapping modelGroundShadowIDMapping,
            IToolKit toolkit,
            LightVisualization lightVisualization,
            CameraUser cameraUser,
            IGlobalDrawingSettings globalDrawingSettings,
            CameraVisualization cameraVisualization,
            BackgroundUser backgroundUser,
            INeurayDrawingToolkit neurayDrawingToolkit,
            DecalUser decalUser,
            CutPlaneVisualizer cutPlaneVisualizer,
            CutPlaneUser cutPlaneUser)
            : base(documentContextProvider, sceneUser, lightUser, modelVisualization, modelSceneIDMapping, modelGroundShadowIDMapping, cutPlaneUser) {

            this.toolkit = toolkit;
            this.decalUser = decalUser;
            this.cutPlaneVisualizer = cutPlaneVisualizer;
            this.neurayDrawingToolkit = neurayDrawingToolkit;
            this.backgroundUser = backgroundUser;
            this.cameraVisualization = cameraVisualization;
            this.globalDrawingSettings = globalDrawingSettings;
            this.cameraUser = cameraUser;
            this.lightVisualization = lightVisualization;
            // Both flags start enabled; clearing EnableStereoVisualization forces mono output, and
            // clearing EnableSphericalPerspectiveProjection forces the plain copy filter for
            // spherical cameras.
            EnableStereoVisualization = true;
            EnableSphericalPerspectiveProjection = true;
        }
        #endregion Constructor

        #region AProjectDrawingStrategy Overrides (OnInit)

        protected override void DocumentInitialized() {
            // Services are fetched here rather than in the constructor because DocumentContext is
            // only available once the document is initialized.
            extensionManager = DocumentContext.GetService<IViewportDrawingExtensionManager>();
            selectingMode = DocumentContext.GetService<ISelectingMode>(); 
        }

        #endregion AProjectDrawingStrategy Overrides (OnInit)

        #region INeurayDisplayDrawingStrategy Implementation

        /// <summary>
        /// Replaces the current targets; the next BuildWorldPassData call draws from the new ones.
        /// </summary>
        public void AssignNeurayTargets(INeurayRenderTargets neurayTextures) {
            this.neurayTextures = neurayTextures;
        }

        #endregion INeurayDisplayDrawingStrategy Implementation

        #region IProjectDrawingStrategy Implementation

        /// <summary>
        /// One world pass, so BuildWorldPassData ignores its worldPassIndex argument.
        /// </summary>
        public override int GetWorldPassCount() {
            return 1;
        }

        public override void BuildWorldPassData(IDrawingPass pass, int worldPassIndex) {

            // The default clear color has zero alpha, so any area not covered by an image stays
            // transparent.
            pass.DrawingTarget.ClearColor = new Color4(0, 1, 0, 0);
            pass.DrawingTarget.EnableClearColor = true;
            pass.DrawingTarget.EnableClearDepth = true;

			if (SimpleCurrents.CurrentBackground != null) {
				// A current background replaces the clear color, but alpha is forced to 0, keeping
				// the cleared area transparent.
				pass.DrawingTarget.ClearColor = SimpleCurrents.CurrentBackground.BackgroundColor.WithAlpha(0).ToColor4();
			}

            // In Direct3D the Max blend operation ignores the blend factors and keeps the larger
            // of source and destination per channel. Against the zero-alpha clear, the image's own
            // alpha therefore comes through.
            var drawState = new DrawState {
                AlphaBlendOperation = BlendOperation.Max,
                AlphaSourceBlend = Blend.One,
                AlphaDestinationBlend = Blend.Zero,
                BlendOperation = BlendOperation.Max,
                SourceBlend = Blend.One,
                DestinationBlend = Blend.Zero
            };

            var stereo = SimpleCurrents.CurrentCamera.StereoMode;
            if(!EnableStereoVisualization) {
                stereo = CameraStereoTypes.Mono;
            }

            var filterMaterial = new PostProcessMaterial();
            // The projected preview is used only when all three hold: a spherical camera, the
            // strategy flag, and the camera's PreviewProjectedImage.
            if(SimpleCurrents.CurrentCamera.CameraType == CameraTypes.Spherical && EnableSphericalPerspectiveProjection && SimpleCurrents.CurrentCamera.PreviewProjectedImage) {
                filterMaterial.PostProcessFilter = PostProcessFilterEnum.LatLonToProjection;

                // The frustum starts from the camera's aspect ratio (16 by 9 gives about 1.78). It
                // is then forced to an unshifted, uncropped perspective with a fixed 70 degree
                // vertical field of view, so the preview window never depends on the camera's own
                // lens settings.
                var frustum = CameraHelpers.GenerateFrustum(SimpleCurrents.CurrentCamera, SimpleCurrents.CurrentCamera.AspectRatio.x / SimpleCurrents.CurrentCamera.AspectRatio.y, 0.001f, 100000.0f);
                frustum.CameraType = CameraTypes.Perspective;
                frustum.ShiftCenter = Float2.Origin;
                frustum.ShiftCrop = new Float2(1,1);
                frustum.PerspectiveVFov = MathHelpers.DegreesToRadians(70);

                // The inverted orthonormal orientation is a pure rotation; Transform3x3 applies it
                // to directions only, carrying the frustum rays into the spherical image's frame.
                var matrix = Matrix34.InvertOrthonormal(SimpleCurrents.CurrentCamera.SphericalCameraOrientation.ToMatrix34(Float3.Origin));
                
                // Corner rays at normalized positions (-1,1), (1,1), (-1,-1) and (1,-1) become
                // ViewVector00, 10, 01 and 11, the four view directions the lat-lon filter
                // receives.
                filterMaterial.ViewVector00 = matrix.Transform3x3(frustum.CalculateRay(new Float2(-1, 1)).Direction);
                filterMaterial.ViewVector10 = matrix.Transform3x3(frustum.CalculateRay(new Float2(1, 1)).Direction);
                filterMaterial.ViewVector01 = matrix.Transform3x3(frustum.CalculateRay(new Float2(-1, -1)).Direction);
                filterMaterial.ViewVector11 = matrix.Transform3x3(frustum.CalculateRay(new Float2(1, -1)).Direction);
            } else {
                filterMaterial.PostProcessFilter = PostProcessFilterEnum.Copy;
            }

            switch(stereo) {
                case CameraStereoTypes.Mono:
                    // An image whose buffer is not yet initialized is skipped entirely, leaving
                    // only the clear color for this frame.
                    if(neurayTextures.GetTextureAsset(0,0).BufferIsInitialized()) {
                        
                        filterMaterial.PostProcessMap = neurayTextures.GetTextureAsset(0, 0);
                        pass.DrawList.AddDrawable(filterMaterial, toolkit.ScreenQuad, Matrix34.Identity, null, new TextureUsageSet(), false, Guid.Empty, Guid.Empty, drawState, DrawableSubListCategories.RenderDisplay);
                    }
                    break;
                case CameraStereoTypes.StereoTwoUp:
                    if(neurayTextures.GetTextureAsset(0,0).BufferIsInitialized()) {
                        // Each half gets its own clone, so setting its PostProcessMap does not
                        // change the shared filterMaterial.
                        var part0 = (filterMaterial.Clone() as PostProcessMaterial);
                        part0.PostProcessMap = neurayTextures.GetTextureAsset(0, 0);

                        // Halves y and shifts it by -0.5: a quad y of 1 maps to 0 and -1 maps to
                        // -1, placing layer 0 in the lower half.
                        var transform = new Matrix34(1, 0, 0,
                                                       0, .5f, 0,
                                                       0, 0, 1,
                                                       0, -.5f, 0);

                        pass.DrawList.AddDrawable(part0, toolkit.ScreenQuad, transform, null, new TextureUsageSet(),false, Guid.Empty, Guid.Empty, drawState, DrawableSubListCategories.RenderDisplay);
                        
                        // The second half is drawn only when a second layer exists and is ready;
                        // otherwise that half keeps the clear color.
                        if(neurayTextures.GetLayerCount(0) > 1 && neurayTextures.GetTextureAsset(0, 1).BufferIsInitialized()) {
                            var part1 = (filterMaterial.Clone() as PostProcessMaterial);
                            part1.PostProcessMap = neurayTextures.GetTextureAsset(0, 1);

                            // Same halving with a +0.5 shift: y of -1 maps to 0 and 1 maps to 1,
                            // placing layer 1 in the upper half.
                            var transform2 = new Matrix34(1, 0, 0,
                                                           0, .5f, 0,
                                                           0, 0, 1,
                                                           0, 0.5f, 0);

                            pass.DrawList.AddDrawable(part1, toolkit.ScreenQuad, transform2, null, new TextureUsageSet(), false, Guid.Empty, Guid.Empty, drawState, DrawableSubListCategories.RenderDisplay);
                        }
                    }
                    break;
                case CameraStereoTypes.StereoAnaglyph:
                    if (neurayTextures.GetTextureAsset(0, 0).BufferIsInitialized()) {
                        // The eye image falls back to layer 0 when only one layer exists, so eye
                        // and lum can be the same texture.
                        var eye = neurayTextures.GetLayerCount(0) > 1 ? neurayTextures.GetTextureAsset(0, 1) : neurayTextures.GetTextureAsset(0, 0);
                        var lum = neurayTextures.GetTextureAsset(0, 0);

                        //combine and destroy right eye
                        if(neurayTextures.GetLayerCount(0) > 1 && lum != null && lum.BufferIsInitialized()) {
                            var part1 = (filterMaterial.Clone() as PostProcessMaterial);
                            // The anaglyph variant chosen keeps the lat-lon projection when it was
                            // selected above, so both effects apply in one draw.
                            if(part1.PostProcessFilter == PostProcessFilterEnum.LatLonToProjection) {
                                part1.PostProcessFilter = PostProcessFilterEnum.LatLonToProjectionAnaglyph;
                            } else {
                                part1.PostProcessFilter = PostProcessFilterEnum.Anaglyph;
                            }

                            part1.PostProcessMap = eye;
                            part1.PostProcessLuminance = lum;

                            pass.DrawList.AddDrawable(part1, toolkit.ScreenQuad, Matrix34.Identity, null, new TextureUsageSet(), false, Guid.Empty, Guid.Empty, drawState, DrawableSubListCategories.RenderDisplay);
                        } else {
                            // With one layer, the single image is drawn with the unchanged filter,
                            // so no anaglyph colouring appears.
                            filterMaterial.PostProcessMap = eye;
                            pass.DrawList.AddDrawable(filterMaterial, toolkit.ScreenQuad, Matrix34.Identity, null, new TextureUsageSet(), false, Guid.Empty, Guid.Empty, drawState, DrawableSubListCategories.RenderDisplay);
                        }
                    }
                    break;
            }


            // Camera setup follows the screen-quad draws; those use fixed screen-space transforms,
            // while the overlays added after it are placed in the scene.
            cameraUser.UseCurrentCamera(this, pass);

            // Render selected cutplanes
            cutPlaneVisualizer.ShowSelectedCutPlanes(SimpleCurrents.CurrentModelSet, Selection.OfType<ICutPlaneDataModel>(), this, pass);

            // Each registered extension appends its own drawables to the same pass after the
            // built-in content.
            foreach(var ext in extensionManager.Extensions) {
                ext.BuildWorldPass(this, pass);
            }

            // Fullscreen watermark render rule
            var watermarkWrapper = neurayDrawingToolkit.WatermarkWrapper;
            if(watermarkWrapper != null) {
                // The watermark is drawn as the diffuse map of the white material, so its texture
                // colors show through unchanged.
                var textureUsageSet = new TextureUsageSet {
                    DiffuseSurfaceMap = BuildTextureUsageForTexture(pass, watermarkWrapper, null, new TextureOperations(), new TextureSettings())
                };
                
                var textureResolution = watermarkWrapper.Resolution;
                var backBufferResolution = pass.DrawingTarget.ViewportSize;

                // Scale is the texture size as a fraction of the viewport: a 512 by 128 texture on
                // a 1920 by 1080 viewport gives about (0.27, 0.12, 1).
                var waterMarkScale = new Float3(((float)textureResolution.x / backBufferResolution.x), ((float)textureResolution.y / backBufferResolution.y), 1);
                if(waterMarkScale.x > 1) {
                    // A texture wider than the viewport is shrunk uniformly. At 2400 pixels wide
                    // on 1920, x is 1.25, and every component is divided by 1.25, giving x exactly
                    // 1 with the width-to-height ratio kept; z becomes 0.8 as well.
                    waterMarkScale = waterMarkScale * (1 / waterMarkScale.x);
                }
                // For a quad spanning -1 to 1, x then runs from 1 - 2*scale.x to 1 and y from -1
                // to -1 + 2*scale.y, which anchors the watermark in the bottom-right corner.
                var waterMarkTranslation = new Float3((1 - waterMarkScale.x), (-1 + waterMarkScale.y), 0);

                // Uses a default DrawState rather than the Max blend above, and goes into the
                // FullscreenNoise category instead of RenderDisplay.
                pass.DrawList.AddDrawable(
                    toolkit.WhiteMaterial, 
                    toolkit.ScreenQuad, 
                    Matrix34.Compose(waterMarkTranslation, waterMarkScale, Float3.Origin), 
                    null, 
                    textureUsageSet, 
                    false, 
                    Guid.Empty, 
                    Guid.Empty, 
                    new DrawState(),
                    DrawableSubListCategories.FullscreenNoise);
            }
        }

        /// <summary>
        /// Returns null when there is no texture wrapper. Otherwise it returns a usage bound to the
        /// device adapter's texture asset storage. An assetHandle that is not an Asset.ImageHandle,
        /// including null as passed here, leaves ImageHandle null.
        /// </summary>
        private ITextureUsage BuildTextureUsageForTexture(IDrawingPass pass, ITextureWrapper textureWrapper, IAssetHandle assetHandle, TextureOperations texops,
            TextureSettings texSet) {
            if (textureWrapper == null) {
                return null;
            }
            var textureUsage = new AssetTextureWrapperUsage(pass.FrameContext.DeviceAdapterContext.TextureAssetStorage);
            Asset.TextureConstructionInfo constructionInfo = new Asset.TextureConstructionInfo {
                ImageHandle = assetHandle as Asset.ImageHandle,
                TextureSettings = texSet,
                TextureOperations = texops
            };
            textureUsage.Initialize(textureWrapper, constructionInfo);
            return textureUsage;
        }


        /// <summary>
        /// Skipped for a spherical camera showing the raw lat-lon image unless it is in two-up
        /// stereo; otherwise the pass is needed only while something is selected.
        /// </summary>
        public override bool IsSelectionPassRequired() {
            //not supported because of display of the UVs if selected, and also makes no sense to visualize pivots anyways.
            if (SimpleCurrents.CurrentCamera.CameraType == CameraTypes.Spherical && !SimpleCurrents.CurrentCamera.PreviewProjectedImage && SimpleCurrents.CurrentCamera.StereoMode != CameraStereoTypes.StereoTwoUp)
                return false;
            
            return Selection.Any();
        }

        #region Selection Pass

        /// <summary>
        /// Each selected item sets a pick target, adds its geometry and sets a highlight color.
        /// Items of unlisted types, and items outside the current model set, add nothing.
        /// </summary>
        public override void BuildSelectionPassData(IDrawingPass drawingPass) {
            //not supported because of display of the UVs if selected, and also makes no sense to visualize pivots anyways.
            if (SimpleCurrents.CurrentCamera.CameraType == CameraTypes.Spherical && !SimpleCurrents.CurrentCamera.PreviewProjectedImage && SimpleCurrents.CurrentCamera.StereoMode != CameraStereoTypes.StereoTwoUp)
                return;

            cameraUser.UseCurrentCamera(this, drawingPass);

            foreach (var selected in Selection) {
                if (selected is IModelInstanceDataModel) {
                    var model = (IModelInstanceDataModel)selected;
                    // A model instance is highlighted only if a model with the same Guid is in the
                    // current model set.
                    if (SimpleCurrents.CurrentModelSet.Models.Any(x => x.Guid == model.Guid)) {
                        drawingPass.DrawingState.PickTarget = PickTarget.Model;
                        ModelVisualization.SetupModelComponents(this, drawingPass, model);
                        drawingPass.DrawingState.ObjectSelectionColor = globalDrawingSettings.ObjectModelSelectionColor;
                    }
                } else if (selected is IInventoryMaterialDataModel) {
                    var material = (IInventoryMaterialDataModel) selected;
                    // Collects every part, across all current models, whose Material is the
                    // selected material instance (reference equality), once each. If no part uses
                    // it, nothing is drawn, though pick target and color are still set.
                    var parts = (SimpleCurrents.CurrentModelSet.Models.SelectMany(model => model.Parts, (model, part) => new {model, part}).Where(b => b.part.Material == material).Select(b => b.part)).Distinct();
                    drawingPass.DrawingState.PickTarget = PickTarget.Material;
                    foreach(var part in parts) {
                        ModelVisualization.SetupModelComponents(this, drawingPass, part);
                    }
                    drawingPass.DrawingState.ObjectSelectionColor = globalDrawingSettings.ObjectMaterialSelectionColor;

                } else if (selected is ILightDataModel) {
                    drawingPass.DrawingState.PickTarget = PickTarget.Model;
                    lightVisualization.GenerateLightObject(this, drawingPass, selected as ILightDataModel);
                    drawingPass.DrawingState.ObjectSelectionColor = globalDrawingSettings.ObjectModelSelectionColor;
                } else if (selected is ICameraDataModel) {
                    // The camera currently viewed through is not drawn, since its own body would
                    // be shown from inside.
                    if (selected != SimpleCurrents.CurrentCamera) {
                        drawingPass.DrawingState.PickTarget = PickTarget.Model;
                        cameraVisualization.ShowCamera(this, drawingPass, selected as ICameraDataModel);
                        drawingPass.DrawingState.ObjectSelectionColor = globalDrawingSettings.ObjectModelSelectionColor;
                    }
                } else if (selected is IPartInstanceDataModel) {
                    var part = (IPartInstanceDataModel)selected;
                    // Parts are matched by Guid against every part of every current model; a part
                    // from another model set is skipped.
                    if (!SimpleCurrents.CurrentModelSet.Models.Any(m => m.Parts.Any(p => p.Guid == part.Guid))) {
                        continue;
                    }

                    // Part and Material modes both outline the part and all its descendants as
                    // part instances and differ only in color. PartGroup uses its own pick target
                    // and the joint color. Any other mode draws nothing.
                    switch (selectingMode.CurrentMode) {
                        case SelectingModes.Part: {
                            drawingPass.DrawingState.PickTarget = PickTarget.PartInstance;
                            foreach (var child in part.FindAllRecursiveChildPartsAndSelf()) {
                                ModelVisualization.SetupModelComponents(this, drawingPass, child);
                            }
                            drawingPass.DrawingState.ObjectSelectionColor = globalDrawingSettings.ObjectPartSelectionColor;
                            break;
                        }
                        case SelectingModes.PartGroup: {
                            drawingPass.DrawingState.PickTarget = PickTarget.PartGroup;
                            foreach (var child in part.FindAllRecursiveChildPartsAndSelf()) {
                                ModelVisualization.SetupModelComponents(this, drawingPass, child);
                            }
                            drawingPass.DrawingState.ObjectSelectionColor = globalDrawingSettings.ObjectJointSelectionColor;
                            break;
                        }
                        case SelectingModes.Material: {
                            drawingPass.DrawingState.PickTarget = PickTarget.PartInstance;
                            foreach (var child in part.FindAllRecursiveChildPartsAndSelf()) {
                                ModelVisualization.SetupModelComponents(this, drawingPass, child);
                            }
                            drawingPass.DrawingState.ObjectSelectionColor = globalDrawingSettings.ObjectMaterialSelectionColor;
                            break;
                        }
                        default:
                            break;
                    }
                } else if (selected is IDecalDataModel) {
                    // Decals are always picked as part instances; only the highlight color follows
                    // the selecting mode.
                    drawingPass.DrawingState.PickTarget = PickTarget.PartInstance;
                    decalUser.SetupDecalNode(this, drawingPass, selected as IDecalDataModel, null);
                    if (selectingMode.CurrentMode == SelectingModes.Material) {
                        drawingPass.DrawingState.ObjectSelectionColor = globalDrawingSettings.ObjectMaterialSelectionColor;
                    } else {
                        drawingPass.DrawingState.ObjectSelectionColor = globalDrawingSettings.ObjectPartSelectionColor;
                    }
                } else if (selected is ICutPlaneDataModel) {
                    drawingPass.DrawingState.PickTarget = PickTarget.Model;
                    // The cut plane is drawn on its own, unlike the world pass, which draws all
                    // selected cut planes together.
                    cutPlaneVisualizer.ShowSelectedCutPlanes(SimpleCurrents.CurrentModelSet, new[] {selected as ICutPlaneDataModel}, this, drawingPass);
                    drawingPass.DrawingState.ObjectSelectionColor = globalDrawingSettings.ObjectPartSelectionColor;
                }
            }
        }

        #endregion Selection Pass

        /// <summary>
        /// Null means this viewport requests no post-processing data; the image arrives already
        /// finished.
        /// </summary>
        public override PostProcessingData GetPostProcessingData() {
            return null;
        }

        #region Pass Data Builders

        /// <summary>
        /// Environment, local lighting, shadow, planar reflection, picking and face picking passes
        /// add nothing; only the world and selection passes produce drawables.
        /// </summary>
        public override void BuildEnvironmentPassData(IDrawingPass pass, Guid environmentID) {
        }

        public override void BuildLocalLightingEnvironmentPassData(IDrawingPass pass, Guid environmentID) {
        }

        public override void BuildShadowPassData(IDrawingPass pass, Guid lightID) {
        }

        public override void BuildPlanarReflectionPassData(IDrawingPass pass, Guid planarReflectorID) {
        }

        public override void BuildPickingPassData(IDrawingPass pass) {
        }

        public override void BuildFacePickingPassData(IDrawingPass pass, IPartInstanceDataModel part) {
        }

        #endregion Pass Data Builders

        /// <summary>
        /// Like the builders above, the environment shadow pass adds nothing.
        /// </summary>
        public override void BuildEnvironmentShadowPassData(IDrawingPass drawingPass, Guid guid) {
           
        }

        #endregion IProjectDrawingStrategy Implementation
    }
}
