/*
 * Builds the drawing passes for a viewer that shows a Neuray render-target texture over the
 * rasterized scene. The one world pass copies the white-balance source render target to the screen
 * using the current camera's gamma and brightness. It then alpha-blends the Neuray texture on top
 * using a stored coefficient, places an optional watermark in a corner, and lets each viewport
 * extension add to the pass. AssignNeurayTextures supplies the texture and blend amount, and
 * DocumentInitialized must run before any world or selection pass, because both read the services
 * it resolves. A separate selection pass redraws the selected objects with colors from the global
 * drawing settings, while the shadow, environment, reflection and picking passes add nothing.
 */
using System;
using System.Linq;
using Daldarix.Common.Asset.Asset;
using Daldarix.Common.Asset.Direct3DWrapper;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Raytrace.Neuray.Viewer.Interfaces;
using Daldarix.LorbeTra.Drawing.Base;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Low;
using Daldarix.LorbeTra.Drawing.Manage;
using Daldarix.LorbeTra.Drawing.Pass;
using Daldarix.LorbeTra.ProjectDrawing.DrawingStrategy;
using Daldarix.LorbeTra.ProjectDrawing.DrawingStrategy.StrategyComponents;
using Daldarix.LorbeTra.ProjectDrawing.Interfaces;
using Low = Daldarix.LorbeTra.Drawing.Low;

// ReSharper disable ImplicitlyCapturedClosure
#pragma warning disable 472

namespace Daldarix.Raytrace.Neuray.Viewer.Drawing
{
    public class NeurayBlendingDisplayDrawingStrategy : AProjectDrawingStrategy, INeurayDisplayDrawingStrategy
    {
        private readonly LightVisualization lightVisualization;
        private readonly CameraUser cameraUser;
        private readonly IGlobalDrawingSettings globalDrawingSettings;
        private readonly CameraVisualization cameraVisualization;
        private readonly INeurayDrawingToolkit neurayDrawingToolkit;
        private readonly DecalUser decalUser;
        private readonly CutPlaneVisualizer cutPlaneVisualizer;
        private readonly BackgroundUser backgroundUser;
        private readonly AnimationVisualizer animationVisualizer;
        private readonly PhysicsPathVisualizer physicsPathVisualizer;
        private readonly IPostProcessingPassGenerator postProcessingPassGenerator;
        private readonly Low.IToolKit toolkit;
        /// <summary>
        /// Resolved from the document context in DocumentInitialized rather than in the
        /// constructor; they stay null until then, and BuildBlendingPass and BuildSelectionPassData
        /// dereference them.
        /// </summary>
        private IViewportDrawingExtensionManager extensionManager;
        private ISelectingMode selectingMode;
        /// <summary>
        /// Null until AssignNeurayTextures is called; while null, ShowNeurayAndLens skips the
        /// Neuray overlay and draws only the watermark.
        /// </summary>
        private INeurayRenderTargets neurayTextures;
        /// <summary>
        /// Passed unchanged to the CopyBlend material as CopyBlendValue on every world pass.
        /// </summary>
        private float neurayTextureBlendCoefficient;

        public NeurayBlendingDisplayDrawingStrategy(IProjectDocumentContextProvider documentContextProvider, SceneUser sceneUser, LightUser lightUser, ModelVisualization modelVisualization, ModelSceneIDMapping modelSceneIDMapping, ModelGroundShadowIDMapping modelGroundShadowIDMapping, Low.IToolKit toolkit, LightVisualization lightVisualization, CameraUser cameraUser, IGlobalDrawingSettings globalDrawingSettings, CameraVisualization cameraVisualization, BackgroundUser backgroundUser, INeurayDrawingToolkit neurayDrawingToolkit, DecalUser decalUser, AnimationVisualizer animationVisualizer, PhysicsPathVisualizer physicsPathVisualizer, IPostProcessingPassGenerator postProcessingPassGenerator, CutPlaneUser cutPlaneUser, CutPlaneVisualizer cutPlaneVisualizer)
            : base(documentContextProvider, sceneUser, lightUser, modelVisualization, modelSceneIDMapping, modelGroundShadowIDMapping, cutPlaneUser)
        {
            this.toolkit = toolkit;
            this.postProcessingPassGenerator = postProcessingPassGenerator;
            this.cutPlaneVisualizer = cutPlaneVisualizer;
            this.physicsPathVisualizer = physicsPathVisualizer;
            this.animationVisualizer = animationVisualizer;
            this.decalUser = decalUser;
            this.neurayDrawingToolkit = neurayDrawingToolkit;
            this.backgroundUser = backgroundUser;
            this.cameraVisualization = cameraVisualization;
            this.globalDrawingSettings = globalDrawingSettings;
            this.cameraUser = cameraUser;
            this.lightVisualization = lightVisualization;
        }

        protected override void DocumentInitialized()
        {
            extensionManager = DocumentContext.GetService<IViewportDrawingExtensionManager>();
            selectingMode = DocumentContext.GetService<ISelectingMode>();
        }

        /// <summary>
        /// Each call replaces both the targets and the coefficient. Passing null turns the overlay
        /// off from the next world pass on.
        /// </summary>
        public void AssignNeurayTextures(INeurayRenderTargets neurayTextures, float blendamt)
        {
            this.neurayTextures = neurayTextures;
            neurayTextureBlendCoefficient = blendamt;
        }

        /// <summary>
        /// One world pass only, so BuildWorldPassData ignores worldPassIndex and always builds the
        /// blending pass.
        /// </summary>
        public override int GetWorldPassCount()
        {
            return 1;
        }

        public override void BuildWorldPassData(IDrawingPass pass, int worldPassIndex)
        {
            BuildBlendingPass(pass);
        }

        private void BuildRasterDisplayWorldPass(IDrawingPass pass)
        {
        }

        private void BuildBlendingPass(IDrawingPass pass)
        {
            // The background color is kept but its alpha is set to zero, so pixels nothing draws
            // over are cleared as transparent. With no current background, the target's existing
            // ClearColor is left as it is.
            if (SimpleCurrents.CurrentBackground != null)
                pass.DrawingTarget.ClearColor = SimpleCurrents.CurrentBackground.BackgroundColor.WithAlpha(0f).ToColor4();

            // Sets up the current camera on the pass before any drawables are added.
            cameraUser.UseCurrentCamera(this, pass);

            // Don't use white balancer, use the surface/beauty shot
            var whiteBalanceSource = postProcessingPassGenerator.GetWhiteBalanceSourceRenderTarget(pass.FrameContext, pass.FrameContext.Resolution);

            // Built before the null check below, so SimpleCurrents.CurrentCamera must be non-null
            // whenever a world pass is built, even if the copy is then skipped.
            var copyMaterial = new PostProcessMaterial
                               {
                                   PostProcessFilter = MaterialDescription.PostProcessFilterEnum.Copy,
                                   PostProcessMap = whiteBalanceSource,
                                   OutputGammaCorrection = SimpleCurrents.CurrentCamera.GammaCorrection,
                                   OutputBrightness = SimpleCurrents.CurrentCamera.OutputBrightness
                               };
            
            // The copy is added only when the source exists and has actually been written, so an
            // empty or unrendered target is never copied. It uses a default DrawState and goes
            // into the RenderDisplay sublist.
            if (whiteBalanceSource != null && whiteBalanceSource.IsWrittenRenderTarget())
                pass.DrawList.AddDrawable(copyMaterial, toolkit.ScreenQuad, Matrix34.Identity, null, new TextureUsageSet(), useLocalLighting: false, environmentMapSource: Guid.Empty, partGuid: Guid.Empty, drawState: new DrawState(), sublistCategory: DrawableSubListCategories.RenderDisplay);

            // The Neuray drawable goes into the RenderDisplayBlended sublist, separate from the
            // copy's RenderDisplay sublist.
            ShowNeurayAndLens(pass);

            // Extensions get the pass last, after the copy, overlay and watermark drawables have
            // been added.
            foreach (var extension in extensionManager.Extensions)
                extension.BuildWorldPass(this, pass);
        }

        private void ShowNeurayAndLens(IDrawingPass pass)
        {
            // Standard "over" blending for both color and alpha: result = source * sourceAlpha +
            // destination * (1 - sourceAlpha). Depth testing is off so the full-screen quad is
            // never rejected by scene depth.
            var drawState = new DrawState
                            {
                                AlphaBlendOperation = BlendOperation.Add,
                                AlphaSourceBlend = Blend.SourceAlpha,
                                AlphaDestinationBlend = Blend.InvSourceAlpha,

                                BlendOperation = BlendOperation.Add,
                                SourceBlend = Blend.SourceAlpha,
                               DestinationBlend = Blend.InvSourceAlpha,
                                EnableDepthTest = false,
                            };

            if (neurayTextures != null)
            {
                // Only the texture at index (0, 0) is shown.
                var textureAsset = neurayTextures.GetTextureAsset(0, 0);

                // CopyBlend samples the Neuray texture and applies neurayTextureBlendCoefficient.
                // Unlike the copy above, no gamma or brightness is set here.
                var copyMaterial = new PostProcessMaterial
                                   {
                                       PostProcessFilter = MaterialDescription.PostProcessFilterEnum.CopyBlend,
                                       CopyBlendValue = neurayTextureBlendCoefficient,
                                       PostProcessMap = textureAsset,
                                   };

                pass.DrawList.AddDrawable(copyMaterial, toolkit.ScreenQuad, Matrix34.Identity, null, new TextureUsageSet(), useLocalLighting: false, environmentMapSource: Guid.Empty, partGuid: Guid.Empty, drawState: drawState, sublistCategory: DrawableSubListCategories.RenderDisplayBlended);
            }

            // The watermark is optional. When the toolkit provides none, nothing more is drawn.
            var watermarkWrapper = neurayDrawingToolkit.WatermarkWrapper;
            if (watermarkWrapper != null)
            {
                // The watermark is bound as the diffuse map of the plain white material, with no
                // asset handle and default texture operations and settings.
                var usageSet = new TextureUsageSet
                {
                    DiffuseSurfaceMap = BuildTextureUsageForTexture(pass, watermarkWrapper, null, new TextureOperations(), new TextureSettings())
                };

                var txtrSize = watermarkWrapper.Resolution;
                var viewSize = pass.DrawingTarget.ViewportSize;

                // Scale is the texture size over the viewport size on each axis, so the watermark
                // keeps its pixel size. For example, a 256x128 watermark on a 1920x1080 viewport
                // gives (0.133, 0.119).
                var scale = new Float3( ( float )txtrSize.x / viewSize.x, ( float )txtrSize.y / viewSize.y, 1 );

                // Only the width is clamped. If the watermark is wider than the viewport, both
                // axes shrink by the same factor, keeping the aspect ratio. For example, 2560x200
                // on 1280x720 gives (2, 0.278), which becomes (1, 0.139).
                if (scale.x > 1)
                    scale *= 1 / scale.x;

                // If the screen quad spans -1..1, shifting its center by 1 - scale.x puts its
                // right edge at x = 1, and -1 + scale.y puts its bottom edge at y = -1, which is
                // the bottom-right corner. With scale.x = 0.133, the quad spans x from 0.733 to 1.
                var translation = new Float3(1 - scale.x, -1 + scale.y, 0 );
                // Drawn with a default DrawState into the FullscreenNoise sublist, separate from
                // the blended Neuray overlay.
                pass.DrawList.AddDrawable(toolkit.WhiteMaterial, toolkit.ScreenQuad, Matrix34.Compose(translation,scale,Float3.Origin), null, usageSet, useLocalLighting: false, environmentMapSource: Guid.Empty, partGuid: Guid.Empty, drawState: new DrawState(), sublistCategory: DrawableSubListCategories.FullscreenNoise);
            }
        }

        /// <summary>
        /// Returns null for a null wrapper. Otherwise it wraps the texture in a usage backed by the
        /// frame's texture asset storage. An assetHandle that is not an ImageHandle becomes a null
        /// ImageHandle through the "as" cast; the watermark call passes null anyway.
        /// </summary>
        private ITextureUsage BuildTextureUsageForTexture(IDrawingPass pass, ITextureWrapper textureWrapper, IAssetHandle assetHandle, TextureOperations texops, TextureSettings texSet)
        {
            if (textureWrapper == null)
                return null;

            var textureUsage = new AssetTextureWrapperUsage(pass.FrameContext.DeviceAdapterContext.TextureAssetStorage);
            TextureConstructionInfo constructionInfo;

            constructionInfo = new TextureConstructionInfo
                               {
                                   ImageHandle = assetHandle as ImageHandle,
                                   TextureSettings = texSet,
                                   TextureOperations = texops
                               };

            textureUsage.Initialize(textureWrapper, constructionInfo);

            return textureUsage;
        }

        /// <summary>
        /// No selection pass is built for spherical cameras or when nothing is selected.
        /// BuildSelectionPassData repeats the camera check, so it also draws nothing if it is
        /// called directly.
        /// </summary>
        public override bool IsSelectionPassRequired()
        {
            if (SimpleCurrents.CurrentCamera.CameraType == CameraTypes.Spherical) return false;
            return Selection.Any();
        }

        /// <summary>
        /// Each selected item is tested against the data-model interfaces in this order, and only
        /// the first matching branch runs. Items of any other type are ignored. For each drawn
        /// item, the pick target is set before its drawables are added and the selection color
        /// afterwards.
        /// </summary>
        public override void BuildSelectionPassData(IDrawingPass drawingPass)
        {
            if (SimpleCurrents.CurrentCamera.CameraType == CameraTypes.Spherical) return;
            cameraUser.UseCurrentCamera(this, drawingPass);
            foreach (var data in Selection)
            {
                if (data is IModelInstanceDataModel)
                {
                    var model = (IModelInstanceDataModel)data;
                    // Models not in the current model set are skipped, so a selection left over
                    // from another model set draws nothing.
                    if (SimpleCurrents.CurrentModelSet.Models.Any(x => x.Guid == model.Guid))
                    {
                        drawingPass.DrawingState.PickTarget = PickTarget.Model;
                        ModelVisualization.SetupModelComponents(this, drawingPass, model);
                        drawingPass.DrawingState.ObjectSelectionColor = globalDrawingSettings.ObjectModelSelectionColor;
                    }
                }
                else if (data is IInventoryMaterialDataModel)
                {
                    var dataModel = (IInventoryMaterialDataModel)data;
                    // Collects every part in the current model set whose material is the selected
                    // material. Distinct removes duplicates under the parts' default equality, so
                    // no part is set up twice.
                    var allMatchingParts = (from model in SimpleCurrents.CurrentModelSet.Models
                                           from part in model.Parts
                                           where part.Material == dataModel
                                           select part).Distinct();
                    drawingPass.DrawingState.PickTarget = PickTarget.Material;
                    foreach (var matchingPart in allMatchingParts)
                    {
                        ModelVisualization.SetupModelComponents(this, drawingPass, matchingPart);
                    }
                    drawingPass.DrawingState.ObjectSelectionColor = globalDrawingSettings.ObjectMaterialSelectionColor;
                }
                else if (data is ILightDataModel)
                {
                    drawingPass.DrawingState.PickTarget = PickTarget.Model;
                    lightVisualization.GenerateLightObject(this, drawingPass, data as ILightDataModel);
                    drawingPass.DrawingState.ObjectSelectionColor = globalDrawingSettings.ObjectModelSelectionColor;
                }
                else if (data is ICameraDataModel)
                {
                    // The current camera is the viewpoint, so it is never drawn as a selected
                    // object.
                    if (data != SimpleCurrents.CurrentCamera)
                    {
                        drawingPass.DrawingState.PickTarget = PickTarget.Model;
                        cameraVisualization.ShowCamera(this, drawingPass, data as ICameraDataModel);
                        drawingPass.DrawingState.ObjectSelectionColor = globalDrawingSettings.ObjectModelSelectionColor;
                    }
                }
                else if (data is IPartInstanceDataModel)
                {
                    var part = (IPartInstanceDataModel)data;
                    // The part is matched by Guid against every model's direct Parts list; a part
                    // not found there is skipped with continue.
                    if (!SimpleCurrents.CurrentModelSet.Models.Any(m => m.Parts.Any(p => p.Guid == part.Guid))) continue;
                    // All three modes draw the part together with all its recursive child parts,
                    // and differ only in pick target and selection color. Any other mode draws
                    // nothing for the part.
                    switch (selectingMode.CurrentMode)
                    {
                        case SelectingModes.Part:
                            drawingPass.DrawingState.PickTarget = PickTarget.Part;
                            foreach (var parentPart in part.FindAllRecursiveChildPartsAndSelf())
                            {
                                ModelVisualization.SetupModelComponents(this, drawingPass, parentPart);
                            }
                            drawingPass.DrawingState.ObjectSelectionColor = globalDrawingSettings.ObjectPartSelectionColor;
                            break;
                        case SelectingModes.PartGroup:
                            drawingPass.DrawingState.PickTarget = PickTarget.PartGroup;
                            foreach (var parentPart in part.FindAllRecursiveChildPartsAndSelf())
                            {
                                ModelVisualization.SetupModelComponents(this, drawingPass, parentPart);
                            }
                            drawingPass.DrawingState.ObjectSelectionColor = globalDrawingSettings.ObjectJointSelectionColor;
                            break;
                        case SelectingModes.Material:
                            drawingPass.DrawingState.PickTarget = PickTarget.Part;
                            foreach (var parentPart in part.FindAllRecursiveChildPartsAndSelf())
                            {
                                ModelVisualization.SetupModelComponents(this, drawingPass, parentPart);
                            }
                            drawingPass.DrawingState.ObjectSelectionColor = globalDrawingSettings.ObjectMaterialSelectionColor;
                            break;
                    }
                }
                else if (data is IDecalDataModel)
                {
                    drawingPass.DrawingState.PickTarget = PickTarget.Part;
                    decalUser.SetupDecalNode(this, drawingPass, data as IDecalDataModel, null);
                    // A decal is highlighted in the material color in Material mode and in the
                    // part color in every other mode.
                    if (selectingMode.CurrentMode == SelectingModes.Material)
                        drawingPass.DrawingState.ObjectSelectionColor = globalDrawingSettings.ObjectMaterialSelectionColor;
                    else
                        drawingPass.DrawingState.ObjectSelectionColor = globalDrawingSettings.ObjectPartSelectionColor;

                }
                else if (data is ICutPlaneDataModel)
                {
                    drawingPass.DrawingState.PickTarget = PickTarget.Model;
                    // The visualizer takes a collection, so the single cut plane is wrapped in a
                    // one-element array.
                    cutPlaneVisualizer.ShowSelectedCutPlanes(SimpleCurrents.CurrentModelSet, new[] { data as ICutPlaneDataModel }, this, drawingPass);
                    drawingPass.DrawingState.ObjectSelectionColor = globalDrawingSettings.ObjectPartSelectionColor;
                }
            }
        }
        /// <summary>
        /// No post-processing data is returned for this strategy.
        /// </summary>
        public override PostProcessingData GetPostProcessingData()
        {
            return null;
        }

        /// <summary>
        /// The environment, local-lighting, shadow, planar-reflection, picking, face-picking and
        /// environment-shadow passes are deliberately left empty, so this strategy adds no
        /// drawables to them.
        /// </summary>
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
        }

        public override void BuildFacePickingPassData(IDrawingPass pass, IPartInstanceDataModel part)
        {
        }

        public override void BuildEnvironmentShadowPassData(IDrawingPass drawingPass, Guid guid)
        {
        }
    }
}
