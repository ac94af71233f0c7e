/*
 * Turns a background data model and optional background and foreground plates into drawables on a
 * drawing pass. It draws a gumdrop or sphere mesh textured with an image or a procedural sun-sky
 * texture, an optional ground plane for shadows and reflections, screen-space plate quads and an
 * optional stack of blended volume slices. Meshes and sun-sky textures built for each background
 * model are cached in a dictionary and reused until the model no longer matches, while one ground
 * plane mesh is shared by all models. The public Use methods filter the pass type, fetch or
 * rebuild cached data through AcquireNodeData, then call the private Build methods in a fixed
 * order. Device disposing, device lost, mesh-cleaning VRAM events and Dispose each release the
 * cached meshes and textures, so they are rebuilt on next use.
 */
#nullable enable

using Daldarix.Common.Asset.Asset;
using Daldarix.Common.Asset.Direct3DWrapper;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Graphics.Geometry;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Project.Base;
using Daldarix.LorbeTra.Drawing.Base;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Low;
using Daldarix.LorbeTra.Drawing.Manage;
using Daldarix.LorbeTra.Drawing.Pass;
using Daldarix.LorbeTra.ProjectDrawing.Interfaces;
using Daldarix.LorbeTra.ProjectDrawing.Manage;
using System;
using System.Collections.Generic;

namespace Daldarix.LorbeTra.ProjectDrawing.DrawingStrategy.StrategyComponents;

/// <summary>
/// Holds GPU meshes and textures between device events; the constructor subscribes to three device
/// context events, and only Dispose removes those subscriptions.
/// </summary>
public class BackgroundUser : IDisposable
{
    /// <summary>
    /// Cache keyed by the background data model instance; each entry owns the gumdrop or sphere
    /// mesh and the sun-sky texture built for that model, and CleanEntry releases them when the
    /// entry is replaced or flushed.
    /// </summary>
    private readonly Dictionary<IBackgroundDataModel, BackgroundNodeData> nodeData = [];

    private readonly IToolKit toolKit;

    private readonly IDeviceAdapterContext deviceAdapterContext;

    private readonly IDeviceContext deviceContext;

    private readonly IGlobalDrawingSettings globalDrawingSettings;

    /// <summary>
    /// Shared by shadow and reflection drawing and created lazily by whichever of
    /// BuildGroundPlaneShadow or BuildGroundPlaneReflection runs first, so its size argument comes
    /// from that first caller; FlushData disposes it and sets it back to null.
    /// </summary>
    private MeshWrapper? groundPlane;

    public BackgroundUser(IDeviceContext deviceContext, IToolKit toolKit, IDeviceAdapterContext deviceAdapterContext, IGlobalDrawingSettings globalDrawingSettings)
    {
        this.toolKit = toolKit;
        this.deviceAdapterContext = deviceAdapterContext;
        this.globalDrawingSettings = globalDrawingSettings;
        this.deviceContext = deviceContext;
        // These subscriptions keep the caches in step with the device; Dispose(bool) removes them.
        deviceContext.DeviceDisposingEvent += DeviceContextDeviceDisposing;
        deviceContext.DeviceLostEvent += DeviceContextDeviceLost;
        deviceContext.CleaningVram += DeviceContextCleaningVram;
    }

    public void UseCurrentBackground(IProjectDrawingStrategy drawingStrategy, IDrawingPass pass)
    {
        // Draws whatever background, backplate and foreground plate the strategy currently has
        // selected.
        UseBackground(drawingStrategy, pass, drawingStrategy.SimpleCurrents.CurrentBackground, drawingStrategy.SimpleCurrents.CurrentBackgroundPlate, drawingStrategy.SimpleCurrents.CurrentForegroundPlate);
    }

    public void UseBackground(
        IProjectDrawingStrategy strategy,
        IDrawingPass pass,
        IBackgroundDataModel? backgroundDataModel,
        IBackgroundPlateDataModel? backgroundPlateDataModel,
        IForegroundPlateDataModel? foregroundPlateDataModel)
    {
        // Only normal, selection outline, context overlay and plastic overlay passes draw
        // backgrounds; every other pass type returns before any cache work is done.
        if (pass.DrawingPassType != DrawingPassTypes.Normal && pass.DrawingPassType != DrawingPassTypes.SelectionOutline && pass.DrawingPassType != DrawingPassTypes.ContextOverlay
            && pass.DrawingPassType != DrawingPassTypes.PlasticOverlay)
        {
            return;
        }

        // Called even when a backplate replaces the background, so the cache entry and the shadow
        // intensity copied into it stay current; returns null when no background model is given.
        var data = AcquireNodeData(backgroundDataModel);
        // A plate counts only when it is both active and enabled; a null plate is treated as
        // inactive.
        var backplateActive = backgroundPlateDataModel is { Active: true, Enabled: true };
        var foregroundPlateIsActive = foregroundPlateDataModel is { Active: true, Enabled: true };

        // Without a backplate the full 3D background path runs, and the foreground plate is added
        // afterwards only in the normal pass, so overlay passes never show it.
        if (!backplateActive)
        {
            BuildBackground(strategy, pass, backgroundDataModel);
            if (foregroundPlateIsActive && pass.DrawingPassType == DrawingPassTypes.Normal)
            {
                BuildForegroundPlate(strategy, pass, foregroundPlateDataModel);
            }

            return;
        }

        // With a backplate active, overlay, outline and show-all-hidden passes still draw the 3D
        // background mesh, together with the ground shadow and reflection only where the model
        // requires them.
        if (pass.DrawingPassType == DrawingPassTypes.ContextOverlay || pass.DrawingPassType == DrawingPassTypes.SelectionOutline || pass.DrawingState.ShowAllHiddenObjects)
        {
            if (data != null && backgroundDataModel != null)
            {
                this.BuildBackgroundWithData(strategy, backgroundDataModel, data, pass);
                if (backgroundDataModel.RequiresGroundPlaneShadow())
                {
                    this.BuildGroundPlaneShadow(backgroundDataModel, data, pass);
                }

                if (backgroundDataModel.EnableReflection && backgroundDataModel.RequiresGroundPlaneReflector())
                {
                    this.BuildGroundPlaneReflection(backgroundDataModel, data, pass);
                }
            }
        }
        else if (pass.DrawingPassType == DrawingPassTypes.Normal)
        {
            // In the normal pass the backplate takes the place of the 3D background mesh: only the
            // ground shadow and reflection come from the cached data, then the backplate, then the
            // foreground plate. A plastic overlay pass with an active backplate and hidden objects
            // not shown reaches neither branch and draws nothing.
            if (data != null)
            {
                // backgroundDataModel cannot be null here, because AcquireNodeData returns
                // non-null data only for a non-null model.
                this.BuildGroundPlaneShadow(backgroundDataModel, data, pass);
                if (backgroundDataModel is { EnableReflection: true })
                {
                    this.BuildGroundPlaneReflection(backgroundDataModel, data, pass);
                }
            }

            // build backplate
            if (backplateActive)
            {
                // The backplate goes into the Background2D sub-list and the foreground plate below
                // into ForegroundPlate.
                this.BuildBackgroundPlate(strategy, pass, backgroundPlateDataModel);
            }

            if (foregroundPlateIsActive)
            {
                BuildForegroundPlate(strategy, pass, foregroundPlateDataModel);
            }
        }
    }

    /// <summary>
    /// Draws the 3D background mesh, the ground shadow and reflection, and in normal passes the
    /// volume slices, choosing each part from the pass type and the environment flags.
    /// </summary>
    private void BuildBackground(IProjectDrawingStrategy strategy, IDrawingPass pass, IBackgroundDataModel? backgroundDataModel)
    {
        if (pass.DrawingPassType != DrawingPassTypes.Normal && pass.DrawingPassType != DrawingPassTypes.SelectionOutline && pass.DrawingPassType != DrawingPassTypes.ContextOverlay
            && pass.DrawingPassType != DrawingPassTypes.PlasticOverlay)
        {
            return;
        }

        var data = AcquireNodeData(backgroundDataModel);
        if (data == null)
        {
            return;
        }

        // True when the model asks to be shown only as environment or the strategy forces the
        // environment hidden; a null model counts as not limited.
        var backgroundLimitedToEnvironment = (backgroundDataModel?.ShowInEnvironmentOnly ?? false) || strategy.ForceHideEnvironment;
        // Overlay, outline and show-all-hidden passes always draw the mesh; other passes draw it
        // only when it is not limited to the environment.
        if (pass.DrawingPassType == DrawingPassTypes.ContextOverlay || pass.DrawingPassType == DrawingPassTypes.SelectionOutline || pass.DrawingState.ShowAllHiddenObjects)
        {
            this.BuildBackgroundWithData(strategy, backgroundDataModel, data, pass);
        }
        else if (!backgroundLimitedToEnvironment)
        {
            this.BuildBackgroundWithData(strategy, backgroundDataModel, data, pass);
        }

        // When the environment is forced hidden, neither shadow nor reflection is drawn. A
        // background limited to the environment still gets both, even without
        // RequiresGroundPlaneShadow or RequiresGroundPlaneReflector, so its ground effects remain
        // while its mesh is skipped.
        if (!strategy.ForceHideEnvironment)
        {
            // The null-forgiving operator holds because data was non-null above, which only
            // happens for a non-null model.
            if (!pass.DrawingState.ShowAllHiddenObjects && (backgroundDataModel!.RequiresGroundPlaneShadow() || backgroundLimitedToEnvironment))
            {
                this.BuildGroundPlaneShadow(backgroundDataModel, data, pass);
            }

            if (backgroundDataModel is { EnableReflection: true } &&
                !pass.DrawingState.ShowAllHiddenObjects && (backgroundDataModel.RequiresGroundPlaneReflector() || backgroundLimitedToEnvironment))
            {
                this.BuildGroundPlaneReflection(backgroundDataModel, data, pass);
            }
        }

        // Adds a stack of nearly transparent slices through a fixed box so they build up into a
        // faint volume; only normal passes with EnableSecretSauce draw them.
        if (pass.DrawingPassType == DrawingPassTypes.Normal && backgroundDataModel!.EnableSecretSauce)
        {
            // Alpha 0.005 keeps each slice faint; the visible effect comes from many slices
            // stacked on top of each other.
            var volumeMaterial = new VolumeMaterial { Color = new Color4F(0.9f, 0.9f, 0.9f, 0.005f) };
            // With Add, InvDestinationColor and One the result is source × (1 − destination) +
            // destination, so each slice brightens dark pixels more than bright ones and never
            // darkens the image.
            var drawState = new DrawState
            {
                BlendOperation = BlendOperation.Add,
                SourceBlend = Blend.InvDestinationColor,
                DestinationBlend = Blend.One
            };

            // Negated third axis of the camera matrix; below it only picks the dominant axis and
            // the side the slices start from.
            var cameraDirection = -pass.DrawingCamera.ViewFrustum.CameraMatrix.c;
            // The box spans 16 units in X and Z and 8 in Y, standing on y = 0.
            var volumeAabb = new AxisAlignedBoundingBox(new Float3(-8f, 0f, -8f), new Float3(8f, 8f, 8f));

            // The flat square is scaled to the box's half extents and centred on it: for this box
            // the scales are 8, 4 and 8 and the centre is (0, 4, 0).
            var squareTransform = Matrix34.Identity;
            squareTransform.a.X = (volumeAabb.max.X - volumeAabb.min.X) * 0.5f;
            squareTransform.b.Y = (volumeAabb.max.Y - volumeAabb.min.Y) * 0.5f;
            squareTransform.c.Z = (volumeAabb.max.Z - volumeAabb.min.Z) * 0.5f;
            squareTransform.d = volumeAabb.GetCenter();

            // Slices lie across the axis with the largest absolute camera direction component; Y
            // wins only when strictly largest, X needs to beat Z strictly, and ties between X and
            // Z go to Z. Example: direction (0.6, 0.6, 0.2) takes the X branch, since Y is not
            // strictly larger than X.
            if (Math.Abs(cameraDirection.Y) > Math.Abs(cameraDirection.X) && Math.Abs(cameraDirection.Y) > Math.Abs(cameraDirection.Z))
            {
                // looking "up" or "down", our cube square is parallel to xz plane.
                var inIsFront = cameraDirection.Y < 0 ? volumeAabb.min.Y : volumeAabb.max.Y;
                // When the direction's Y is negative the slices run from y = 0 up to y = 8,
                // otherwise from 8 down to 0.
                var outIsFront = cameraDirection.Y < 0 ? volumeAabb.max.Y : volumeAabb.min.Y;

                // Steps of 0.02 give about 50 slices, and the start is offset by 0.02 times a
                // stratified value taken from the accumulation frame, so slice positions can shift
                // from one accumulated frame to the next. Example: t = 0.5 with negative Y
                // direction places a slice at y = 4.
                for (var t = 0f + 0.02f * SamplingPatterns.StratifiedLinearSequence(pass.FrameContext.AccumulationFrame); t <= 1.0f; t += 0.02f)
                {
                    // Only the translation moves; the scale set above keeps every slice covering
                    // the whole cross-section of the box.
                    squareTransform.d.Y = (inIsFront + (outIsFront - inIsFront) * t);
                    _ = pass.DrawList.AddDrawable(volumeMaterial, toolKit.FlatSquare, squareTransform, null,
                            null, false, Guid.Empty, Guid.Empty, drawState, DrawableSubListCategories.Volumes);
                }
            }
            else if (Math.Abs(cameraDirection.X) > Math.Abs(cameraDirection.Z))
            {
                var inIsFront = cameraDirection.X < 0 ? volumeAabb.min.X : volumeAabb.max.X;
                var outIsFront = cameraDirection.X < 0 ? volumeAabb.max.X : volumeAabb.min.X;

                // Swaps the first two basis axes so the flat square, which the Y branch uses
                // unrotated, is turned to lie across the X axis before it is scaled and placed.
                var copyOrientationFromFlatSquare = new Matrix34(Float3.YAxis, Float3.XAxis, Float3.ZAxis, Float3.Origin);

                // Steps of 0.01 give about 100 slices over the 16-unit X extent, so slice spacing
                // is 16 × 0.01 = 0.16 units, the same as 8 × 0.02 in the Y branch.
                for (var t = 0f + 0.01f * SamplingPatterns.StratifiedLinearSequence(pass.FrameContext.AccumulationFrame); t <= 1.0f; t += 0.01f)
                {
                    squareTransform.d.X = (inIsFront + (outIsFront - inIsFront) * t);
                    var worldMatrix = copyOrientationFromFlatSquare * squareTransform;
                    _ = pass.DrawList.AddDrawable(volumeMaterial, toolKit.FlatSquare, worldMatrix, null,
                            null, false, Guid.Empty, Guid.Empty, drawState, DrawableSubListCategories.Volumes);
                }
            }
            else
            {
                var inIsFront = cameraDirection.Z < 0 ? volumeAabb.min.Z : volumeAabb.max.Z;
                var outIsFront = cameraDirection.Z < 0 ? volumeAabb.max.Z : volumeAabb.min.Z;

                // Reorders the basis axes so the flat square lies across the Z axis for this
                // branch.
                var copyOrientationFromFlatSquare = new Matrix34(Float3.YAxis, Float3.ZAxis, Float3.XAxis, Float3.Origin);

                for (var t = 0f + 0.01f * SamplingPatterns.StratifiedLinearSequence(pass.FrameContext.AccumulationFrame); t <= 1.0f; t += 0.01f)
                {
                    squareTransform.d.Z = (inIsFront + (outIsFront - inIsFront) * t);
                    var worldMatrix = copyOrientationFromFlatSquare * squareTransform;
                    _ = pass.DrawList.AddDrawable(volumeMaterial, toolKit.FlatSquare, worldMatrix, null,
                            null, false, Guid.Empty, Guid.Empty, drawState, DrawableSubListCategories.Volumes);
                }
            }
        }
    }

    /// <summary>
    /// Draws only the background mesh, with no ground shadow, reflection, plates or volume slices;
    /// the pass type filter and null handling match UseBackground.
    /// </summary>
    public void UseBackgroundForThumbnail(IProjectDrawingStrategy strategy, IDrawingPass pass, IBackgroundDataModel? backgroundDataModel)
    {
        if (pass.DrawingPassType != DrawingPassTypes.Normal && pass.DrawingPassType != DrawingPassTypes.SelectionOutline && pass.DrawingPassType != DrawingPassTypes.ContextOverlay
            && pass.DrawingPassType != DrawingPassTypes.PlasticOverlay)
        {
            return;
        }

        var data = AcquireNodeData(backgroundDataModel);
        if (data == null)
        {
            return;
        }

        this.BuildBackgroundWithData(strategy, backgroundDataModel, data, pass);
    }

    /// <summary>
    /// Shows a given texture as a screen quad behind the scene, letterboxed or pillarboxed to keep
    /// its aspect ratio unless fitToWhole stretches it over the viewport.
    /// </summary>
    public void ShowTextureAsBackplate(IProjectDrawingStrategy strategy, IDrawingPass pass, ITextureWrapper tex, float gamma, float brightness, bool fitToWhole)
    {
        var texOps = new TextureOperations();
        // With white balance on, gamma is multiplied and amplification divided by the given
        // values; otherwise the texture operations keep their defaults.
        if (pass.FrameContext.DrawingSettings.EnableWhiteBalance)
        {
            texOps.GammaCorrection *= gamma;
            texOps.Amplification /= brightness;
        }

        // tex is passed directly, so with a non-null tex the result is non-null and its Resolution
        // can be read below.
        var texUsage = this.BuildTextureUsageForTexture(tex, null, texOps, new TextureSettings());
        var aspectMatrix = Matrix34.Identity;

        // Example: a 1920×1080 image (ratio about 1.78) in a 1024×768 viewport (about 1.33) scales
        // the quad height by 1.33 / 1.78 = 0.75, leaving bands above and below; a narrower image
        // scales the width instead.
        var imageRatio = (float)texUsage.Resolution.X / texUsage.Resolution.Y;
        var viewportRatio = (float)pass.FrameContext.FullViewportSize.Width / (float)pass.FrameContext.FullViewportSize.Height;
        if (fitToWhole)
        {
            // Equal ratios skip both scalings and leave the quad covering the whole viewport.
            imageRatio = viewportRatio;
        }

        aspectMatrix.a.X *= viewportRatio / viewportRatio;
        if (imageRatio > viewportRatio)
        {
            aspectMatrix.b.Y *= viewportRatio / imageRatio;
        }

        if (viewportRatio > imageRatio)
        {
            aspectMatrix.a.X *= imageRatio / viewportRatio;
        }

        // Depth testing and cutting planes are off, so scene geometry never hides the quad and
        // cutting planes never clip it.
        var d = new Drawable
        {
            DrawState = { EnableDepthTest = false, EnableCuttingPlanes = false },
            Material = toolKit.WhiteMaterial,
            MeshWrapper = toolKit.ScreenQuad,
            WorldMatrix = aspectMatrix,
            UseLocalLighting = false,
            TextureUsageSet = new TextureUsageSet { DiffuseSurfaceMap = texUsage }
        };

        // Background2D is the same sub-list the backplate uses.
        pass.DrawList.AddDrawable(d, null, DrawableSubListCategories.Background2D);
    }

    /// <summary>
    /// Retrieves a backgrounddata structure. If the input data is too stale, rebuilds it.
    /// </summary>
    private BackgroundNodeData? AcquireNodeData(IBackgroundDataModel? backgroundDataModel)
    {
        // Get the data for the input mesh node
        // if not available, build it
        // if available but stale, rebuild it

        if (backgroundDataModel == null)
        {
            return null;
        }

        // Reuses the cached entry when MeshEquivalent accepts the model, copying the model's
        // current shadow intensity into the cached material on each reuse.
        if (this.nodeData.ContainsKey(backgroundDataModel) && this.nodeData[backgroundDataModel].MeshEquivalent(backgroundDataModel))
        {
            this.nodeData[backgroundDataModel].ShadowMaterial.ShadowIntensity = backgroundDataModel.ShadowIntensity;
            return this.nodeData[backgroundDataModel];
        }

        // A stale entry has its meshes and sun-sky texture disposed and is removed before the new
        // one is added, so Dictionary.Add below never meets a duplicate key.
        if (this.nodeData.ContainsKey(backgroundDataModel))
        {
            CleanEntry(this.nodeData[backgroundDataModel]);
            _ = this.nodeData.Remove(backgroundDataModel);
        }

        var newData = new BackgroundNodeData();
        this.BuildNewBackgroundData(backgroundDataModel, newData);
        this.nodeData.Add(backgroundDataModel, newData);
        return this.nodeData[backgroundDataModel];
    }

    /// <summary>
    /// Calls all of the appropriate build subroutines for the given mesh node to build new data for it that is not stale.
    /// </summary>
    private void BuildNewBackgroundData(IBackgroundDataModel backgroundDataModel, BackgroundNodeData newData)
    {
        // Materials are created for every background type, but meshes only for gumdrop and sphere,
        // so other types get an entry with no mesh.
        newData.ShadowMaterial = new GroundMaterial
        {
            ShadowIntensity = backgroundDataModel.ShadowIntensity,
            EnableReflection = backgroundDataModel.EnableReflection,
            Reflectivity = backgroundDataModel.Reflectivity
        };

        newData.ColorMaterial = new ColorMaterial
        {
            UseVertexColor = false,
            Color = new Color4F(1, 1, 1, 0)
        };

        // With physical sky on, the mesh centre height is fixed at 1 for a gumdrop and 0
        // otherwise; without it the model's ImageCenterHeight is used. The fields stored below
        // always record the model's own ImageCenterHeight.
        var imageCenterHeight = backgroundDataModel.EnablePhysicalSky ? (backgroundDataModel.BackgroundType == BackgroundType.Gumdrop ? 1 : 0) : backgroundDataModel.ImageCenterHeight;

        if (backgroundDataModel.BackgroundType == BackgroundType.Gumdrop)
        {
            var gumDropData = new ProceduralGumdropData(imageCenterHeight, backgroundDataModel.Radius, backgroundDataModel.ArcBegin, backgroundDataModel.ArcEnd);
            newData.GumDropMesh = new MeshWrapper();
            newData.GumDropMesh.InitializeProceduralMesh(ProceduralMeshType.Gumdrop, gumDropData);
            // The model's shape values are kept in the entry alongside the mesh built from them.
            newData.ArcBegin = backgroundDataModel.ArcBegin;
            newData.ArcEnd = backgroundDataModel.ArcEnd;
            newData.ImageCenterHeight = backgroundDataModel.ImageCenterHeight;
            newData.Radius = backgroundDataModel.Radius;
            return;
        }

        if (backgroundDataModel.BackgroundType == BackgroundType.Sphere)
        {
            var sphereData = new ProceduralSphereData(backgroundDataModel.Radius, true, imageCenterHeight);
            newData.SphereMesh = new MeshWrapper();
            newData.SphereMesh.InitializeProceduralMesh(ProceduralMeshType.Sphere, sphereData);
            newData.Radius = backgroundDataModel.Radius;
            newData.ImageCenterHeight = backgroundDataModel.ImageCenterHeight;
        }
    }

    /// <summary>
    /// Draws the cached gumdrop or sphere mesh with the model's rotation, texture and material
    /// settings; other background types add nothing. The model must be non-null.
    /// </summary>
    private void BuildBackgroundWithData(IProjectDrawingStrategy strategy, IBackgroundDataModel? backgroundDataModel, BackgroundNodeData backgroundData, IDrawingPass pass)
    {
        // Rotation about Y is the only transform applied; radius and centre height are already
        // built into the mesh.
        var backgroundTransform = Matrix34.RotationY(backgroundDataModel!.Rotation);

        backgroundData.ShadowMaterial.ShadowIntensity = backgroundDataModel.ShadowIntensity;
        // Reflection is switched off in the material while real-time performance mode is on, even
        // when the model enables it.
        backgroundData.ShadowMaterial.EnableReflection = backgroundDataModel.EnableReflection && !pass.DeviceContext.GlobalDrawingSettings.EnableRealTimePerformanceMode;
        backgroundData.ShadowMaterial.Reflectivity = backgroundDataModel.Reflectivity;
        var pickable = new BackgroundPickable { Data = backgroundDataModel };

        if (backgroundDataModel.BackgroundType == BackgroundType.Gumdrop)
        {
            var textureUsageSet = new TextureUsageSet();
            // The gumdrop goes into the BackgroundShadow sub-list, the same as the ground plane,
            // while the sphere below goes into Background3D.
            var drawableSubListCategory = DrawableSubListCategories.BackgroundShadow;

            Daldarix.Common.Interfaces.Asset.IMeshWrapper? meshWrapper = backgroundData.GumDropMesh;

            if (backgroundDataModel.Texture != null)
            {
                // Cloned so that the edits below do not change the operations stored on the
                // model's texture.
                var texOps = (TextureOperations)backgroundDataModel.Texture.TextureOperations.Clone();
                texOps.Amplification *= backgroundDataModel.Brightness;
                // Mirrors horizontally by negating TileS and moving ShiftS one unit in its
                // direction: TileS 1 and ShiftS 0 become TileS -1 and ShiftS 1, and TileS -1 and
                // ShiftS 0 become TileS 1 and ShiftS -1.
                if (backgroundDataModel.FlipImageX)
                {
                    if (texOps.TileS < 0)
                    {
                        texOps.ShiftS -= 1f;
                    }
                    else
                    {
                        texOps.ShiftS += 1f;
                    }

                    texOps.TileS = -texOps.TileS;
                }

                texOps.GammaCorrection *= backgroundDataModel.GammaCorrection;
                // The model colour tints the texture channel by channel.
                texOps.ColorGain *= new Float3(backgroundDataModel.Color.R, backgroundDataModel.Color.G, backgroundDataModel.Color.B);
                texOps.EnableTextureModulation = false;

                // If the asset is not a texture wrapper, texWrapper is null,
                // BuildTextureUsageForTexture returns null and the mesh is drawn without a diffuse
                // map.
                var texWrapper = strategy.AssetAccessor.GetAsset(backgroundDataModel.Texture) as ITextureWrapper;
                textureUsageSet.DiffuseSurfaceMap = this.BuildTextureUsageForTexture(texWrapper, backgroundDataModel.Texture.AssetHandle, texOps, backgroundDataModel.Texture.TextureSettings);
            }
            else if (backgroundDataModel.EnablePhysicalSky)
            {
                // psData starts at 2048×1024; the first build for a gumdrop uses 512×256 instead.
                var psData = BuildProceduralSunSkyDataFor(backgroundDataModel);
                if (backgroundData.SunSkyTexture == null)
                {
                    psData.Res = new Int2(512, 256);
                }

                // The procedural texture is regenerated when none exists or when the new settings
                // differ by Equals from those it was made with; the old texture is disposed first,
                // so each entry holds at most one.
                if (backgroundData.SunSkyTexture == null || backgroundData.SunSkyCreatedData == null || !backgroundData.SunSkyCreatedData.Equals(psData))
                {
                    backgroundData.SunSkyTexture?.Dispose();
                    backgroundData.SunSkyCreatedData = psData;
                    backgroundData.SunSkyTexture = new TextureWrapper();
                    backgroundData.SunSkyTexture.InitializeProcedural(this.deviceAdapterContext, ProceduralTextureType.SunSkyEnvironment, psData, pass.FrameContext.DeviceContext);
                }

                var tw = backgroundData.SunSkyTexture;
                // The procedural path starts from default operations with RGBE expansion, instead
                // of cloning an image texture's operations, and then applies the same brightness,
                // flip, gamma and tint.
                var texOps = new TextureOperations
                {
                    EnableRGBEExpansion = true
                };
                texOps.Amplification *= backgroundDataModel.Brightness;
                if (backgroundDataModel.FlipImageX)
                {
                    if (texOps.TileS < 0)
                    {
                        texOps.ShiftS -= 1f;
                    }
                    else
                    {
                        texOps.ShiftS += 1f;
                    }

                    texOps.TileS = -texOps.TileS;
                }

                texOps.GammaCorrection *= backgroundDataModel.GammaCorrection;
                texOps.ColorGain *= new Float3(backgroundDataModel.Color.R, backgroundDataModel.Color.G, backgroundDataModel.Color.B);
                textureUsageSet.DiffuseSurfaceMap = this.BuildTextureUsageForTexture(tw, null, texOps, new TextureSettings());
            }

            var drawArgs = new DrawState
            {
                TransparencySortingOrder = 0,
                VisibilityMode = Visibility.All,
                EnableCuttingPlanes = false
            };

            // The shadow-receiving ground material is used unless performance mode is on or shadow
            // intensity is zero or below; for example ShadowIntensity 0 falls back to the plain
            // colour material.
            UserMaterial material = backgroundData.ShadowMaterial;
            if (this.globalDrawingSettings.EnableRealTimePerformanceMode || backgroundDataModel.ShadowIntensity <= 0f)
            {
                material = backgroundData.ColorMaterial;
            }

            _ = pass.DrawList.AddDrawable(material, meshWrapper, backgroundTransform, pickable, textureUsageSet, false, Guid.Empty, backgroundDataModel.Guid, drawArgs, drawableSubListCategory);
            // Tells the pass to include the ground plane in its clipping planes; the mesh, shadow
            // and reflection builders here each set it after adding their drawable.
            pass.DrawingState.IncludeInfiniteGroundPlaneInClippingPlanes = true;
            return;
        }

        // Follows the gumdrop path, but skips the texture when the asset is not a texture wrapper,
        // always uses the colour material and draws into Background3D.
        if (backgroundDataModel.BackgroundType == BackgroundType.Sphere)
        {
            var textureUsageSet = new TextureUsageSet();

            if (backgroundDataModel.Texture != null)
            {
                var texOps = (TextureOperations)backgroundDataModel.Texture.TextureOperations.Clone();
                texOps.Amplification *= backgroundDataModel.Brightness;
                if (backgroundDataModel.FlipImageX)
                {
                    if (texOps.TileS < 0)
                    {
                        texOps.ShiftS -= 1f;
                    }
                    else
                    {
                        texOps.ShiftS += 1f;
                    }

                    texOps.TileS = -texOps.TileS;
                }

                texOps.GammaCorrection *= backgroundDataModel.GammaCorrection;
                texOps.ColorGain *= new Float3(backgroundDataModel.Color.R, backgroundDataModel.Color.G, backgroundDataModel.Color.B);
                texOps.EnableTextureModulation = false;

                if (strategy.AssetAccessor.GetAsset(backgroundDataModel.Texture) is ITextureWrapper texWrapper)
                {
                    textureUsageSet.DiffuseSurfaceMap = this.BuildTextureUsageForTexture(texWrapper, backgroundDataModel.Texture.AssetHandle, texOps, backgroundDataModel.Texture.TextureSettings);
                }
            }
            else if (backgroundDataModel.EnablePhysicalSky)
            {
                var psData = BuildProceduralSunSkyDataFor(backgroundDataModel);
                if (backgroundData.SunSkyTexture == null)
                {
                    // The first sun-sky build for a sphere uses 4096×2048, four times the pixels
                    // of the 2048×1024 default.
                    psData.Res = new Int2(4096, 2048);
                }

                if (backgroundData.SunSkyTexture == null || backgroundData.SunSkyCreatedData == null || !backgroundData.SunSkyCreatedData.Equals(psData))
                {
                    backgroundData.SunSkyTexture?.Dispose();
                    backgroundData.SunSkyCreatedData = psData;
                    backgroundData.SunSkyTexture = new TextureWrapper();
                    backgroundData.SunSkyTexture.InitializeProcedural(this.deviceAdapterContext, ProceduralTextureType.SunSkyEnvironment, psData, pass.FrameContext.DeviceContext);
                }

                var tw = backgroundData.SunSkyTexture;
                var texOps = new TextureOperations
                {
                    EnableRGBEExpansion = true
                };
                texOps.Amplification *= backgroundDataModel.Brightness;
                if (backgroundDataModel.FlipImageX)
                {
                    if (texOps.TileS < 0)
                    {
                        texOps.ShiftS -= 1f;
                    }
                    else
                    {
                        texOps.ShiftS += 1f;
                    }

                    texOps.TileS = -texOps.TileS;
                }

                texOps.GammaCorrection *= backgroundDataModel.GammaCorrection;
                texOps.ColorGain *= new Float3(backgroundDataModel.Color.R, backgroundDataModel.Color.G, backgroundDataModel.Color.B);

                textureUsageSet.DiffuseSurfaceMap = this.BuildTextureUsageForTexture(tw, null, texOps, new TextureSettings());
            }

            var drawArgs = new DrawState
            {
                VisibilityMode = Visibility.All,
                TransparencySortingOrder = 0,
                EnableCuttingPlanes = false
            };

            _ = pass.DrawList.AddDrawable(backgroundData.ColorMaterial, backgroundData.SphereMesh, backgroundTransform, pickable, textureUsageSet, false,
                    Guid.Empty, backgroundDataModel.Guid, drawArgs, DrawableSubListCategories.Background3D);

            pass.DrawingState.IncludeInfiniteGroundPlaneInClippingPlanes = true;
        }
    }

    /// <summary>
    /// Gathers the physical sky settings and the sun direction into the data that drives procedural
    /// sun-sky texture generation.
    /// </summary>
    private ProceduralSunSkyEnvironmentTextureData BuildProceduralSunSkyDataFor(IBackgroundDataModel backgroundDataModel)
    {
        var physicalSkyData = backgroundDataModel.PhysicalSkyData;
        // Default resolution; callers replace it on a first build.
        var psData = new ProceduralSunSkyEnvironmentTextureData(new Int2(2048, 1024));
        psData.Settings.Multiplier = 0.011f;
        // Example: with compute shaders enabled globally and the user setting for compute-shader
        // image conversion on, the multiplier becomes 0.011 × 4 = 0.044.
        if ((this.globalDrawingSettings.EnableComputeShaders && this.deviceAdapterContext.Get<IUserSettings>().UseComputeShadersForImageConversion))
        {
            psData.Settings.Multiplier *= 4f;
        }

        psData.Settings.PostMultiplier = 1f;
        psData.Settings.GroundColor = physicalSkyData.GroundColor.ToColor3F();

        psData.Settings.Haze = physicalSkyData.Haze;
        psData.Settings.HorizonBlur = physicalSkyData.HorizonBlur;
        psData.Settings.NightColor = physicalSkyData.NightColor.ToColor3F();
        psData.Settings.RedBlueShift = physicalSkyData.RedBlueShift;
        psData.Settings.Saturation = physicalSkyData.Saturation;
        psData.Settings.SunGlowIntensity = physicalSkyData.SunGlow;
        psData.Settings.SunDiskIntensity = physicalSkyData.SunIntensity;
        psData.Settings.SunDiskScale = physicalSkyData.SunSize;

        var currentLatitude = physicalSkyData.Latitude;
        var currentLongitude = physicalSkyData.Longitude;
        var currentUtcOffset = physicalSkyData.TimeZoneUtcOffset();
        // The sun direction is derived from longitude, latitude, the time zone offset and the
        // model's time.
        var sunVec = SunAngleCalculator.CalculateSunVector(currentLongitude, currentLatitude, currentUtcOffset, backgroundDataModel.PhysicalSkyData.Time);
        psData.Settings.SunDirection = sunVec;

        return psData;
    }

    /// <summary>
    /// Adds the shared ground plane with the cached shadow material at the identity transform; does
    /// nothing in real-time performance mode.
    /// </summary>
    private void BuildGroundPlaneShadow(IBackgroundDataModel? backgroundDataModel, BackgroundNodeData backgroundData, IDrawingPass pass)
    {
        if (this.globalDrawingSettings.EnableRealTimePerformanceMode)
        {
            return;
        }

        if (this.groundPlane == null)
        {
            this.groundPlane = new MeshWrapper();
            this.groundPlane.InitializeProceduralMesh(ProceduralMeshType.GroundPlane, new ProceduralGroundPlaneData(50f));
        }

        var drawableSubListCategory = DrawableSubListCategories.BackgroundShadow;

        // When the camera matrix's third axis has a negative Y component, the plane moves from
        // BackgroundShadow into the last transparency sub-list, so it is sorted with transparent
        // geometry.
        var cameraMatrix = pass.DrawingCamera.ViewFrustum.CameraMatrix;
        // check the lookat vector of the camera and see if we should show the top or bottom of it
        if (cameraMatrix.c.Y < 0f)
        {
            drawableSubListCategory = DrawableSubListCategories.GetTransparencySubListCategory(TransparencySortingOrder.Last);
        }

        var drawState = new DrawState();

        // Unless below-ground culling is requested, the plane writes no depth, so it does not
        // occlude geometry drawn after it.
        if (!backgroundDataModel!.CullBelowGround)
        {
            drawState.EnableDepthWrite = false;
        }

        drawState.EnableCuttingPlanes = false;

        var pickable = new BackgroundPickable { Data = backgroundDataModel! };
        _ = pass.DrawList.AddDrawable(backgroundData.ShadowMaterial, this.groundPlane, Matrix34.Identity, pickable, null, false, Guid.Empty, backgroundDataModel.Guid,
                drawState, drawableSubListCategory);

        pass.DrawingState.IncludeInfiniteGroundPlaneInClippingPlanes = true;
    }

    /// <summary>
    /// Draws the ground plane a second time with a glossy plastic material whose Fresnel term comes
    /// from the cached reflectivity; does nothing in real-time performance mode.
    /// </summary>
    private void BuildGroundPlaneReflection(IBackgroundDataModel? backgroundDataModel, BackgroundNodeData backgroundData, IDrawingPass pass)
    {
        if (pass.DeviceContext.GlobalDrawingSettings.EnableRealTimePerformanceMode)
        {
            return;
        }

        if (this.groundPlane == null)
        {
            this.groundPlane = new MeshWrapper();
            this.groundPlane.InitializeProceduralMesh(ProceduralMeshType.GroundPlane, new ProceduralGroundPlaneData(100f));
        }

        // Black diffuse with full transmission leaves only the specular reflection, and Roughness
        // 0.0001 keeps it close to a mirror.
        var material = new PlasticMaterial
        {
            DiffuseColor = Color3F.Black,
            Transmission = new Color3F(1f, 1f, 1f),
            SpecularColor = Color3F.White,
            Fresnel0 = backgroundData.ShadowMaterial.Reflectivity,
            Roughness = 0.0001f
        };
        // Source and destination both use the blend factor, so the pipeline's blend factor sets
        // how much of the reflection and of the existing image appear; LessEqual lets the plane
        // pass the depth test where it coincides with the shadow plane drawn at the same place.
        var drawState = new DrawState
        {
            DepthFunction = Compare.LessEqual,
            BlendOperation = BlendOperation.Add,
            SourceBlend = Blend.BlendFactor,
            DestinationBlend = Blend.BlendFactor,
            AlphaBlendOperation = BlendOperation.Add,
            AlphaSourceBlend = Blend.BlendFactor,
            AlphaDestinationBlend = Blend.BlendFactor,
            EnableCuttingPlanes = false
        };

        var pickable = new BackgroundPickable { Data = backgroundDataModel! };
        var meshWrapper = this.groundPlane;

        _ = pass.DrawList.AddDrawable(material, meshWrapper, Matrix34.Identity, pickable, null, false, Guid.Empty, backgroundDataModel!.Guid, drawState, DrawableSubListCategories.BackgroundShadow);
        pass.DrawingState.IncludeInfiniteGroundPlaneInClippingPlanes = true;
    }

    /// <summary>
    /// Draws the backplate texture as a screen quad with depth test off; returns without drawing
    /// when the plate has no texture or the asset is not a texture wrapper. The plate model must be
    /// non-null.
    /// </summary>
    private void BuildBackgroundPlate(IProjectDrawingStrategy strategy, IDrawingPass pass, IBackgroundPlateDataModel? plateDataModel)
    {
        if (!this.GetBackplateAspectMatrixAndTextureAsset(strategy, pass, plateDataModel!, out var aspectMatrix, out var textureWrapper))
        {
            return;
        }

        var drawable = new Drawable
        {
            DrawState = { EnableDepthTest = false, EnableCuttingPlanes = false },
            Material = this.toolKit.WhiteMaterial,
            MeshWrapper = this.toolKit.ScreenQuad,
            TextureUsageSet = new TextureUsageSet()
        };

        // Combines the texture's own operations with those set on the plate before the edits
        // below.
        var texOps = TextureOperations.CombineTextureOperations(plateDataModel!.Texture.TextureOperations, plateDataModel.TextureOperations);
        if (pass.FrameContext.DrawingSettings.EnableWhiteBalance)
        {
            var currentCamera = strategy.SimpleCurrents.CurrentCamera;
            // White balance multiplies by the current camera's gamma and divides by its output
            // brightness, as the foreground plate does.
            texOps.GammaCorrection *= currentCamera.GammaCorrection;
            texOps.Amplification /= currentCamera.OutputBrightness;
        }

        // Float-format textures and RGBE-expanded ones get a further fixed scaling of gamma
        // correction, on top of any white balance.
        if (textureWrapper!.Format == Format.R16_Float || textureWrapper.Format == Format.R16G16B16A16_Float || texOps.EnableRGBEExpansion)
        {
            texOps.GammaCorrection *= 0.5263158f;
        }

        texOps.EnableTextureModulation = false;
        drawable.TextureUsageSet.DiffuseSurfaceMap = this.BuildTextureUsageForTexture(textureWrapper, plateDataModel.Texture.AssetHandle, texOps, plateDataModel.Texture.TextureSettings);
        drawable.WorldMatrix = aspectMatrix;

        // While snapshot tiling with a shifted frustum, the quad is multiplied by the frustum's
        // shift offset matrix so it moves with the tile being rendered.
        if (pass.FrameContext.DrawingSettings.EnableSnapshotTiling && pass.DrawingCamera.ViewFrustum.RequiresShiftOffsetMatrix)
        {
            drawable.WorldMatrix *= Matrix44.ToMatrix34(pass.DrawingCamera.ViewFrustum.ShiftOffsetMatrix);
        }

        drawable.UseLocalLighting = false;
        _ = pass.DrawList.AddDrawable(drawable, null, DrawableSubListCategories.Background2D);
    }

    /// <summary>
    /// Computes the quad scaling for the backplate and fetches its texture; returns false, with
    /// identity and null outputs, when either is missing.
    /// </summary>
    private bool GetBackplateAspectMatrixAndTextureAsset(IProjectDrawingStrategy strategy, IDrawingPass pass, IBackgroundPlateDataModel plateDataModel,
        out Matrix34 aspectMatrix, out ITextureWrapper? textureWrapper)
    {
        aspectMatrix = Matrix34.Identity;
        textureWrapper = null;

        if (plateDataModel.Texture == null)
        {
            return false;
        }

        var r = strategy.AssetAccessor.GetAsset(plateDataModel.Texture);
        textureWrapper = r as ITextureWrapper;

        if (textureWrapper == null)
        {
            return false;
        }

        // The ratio comes from the wrapper's AspectRatio here, while ShowTextureAsBackplate and
        // the foreground plate compute it from the usage resolution.
        var imageRatio = textureWrapper.AspectRatio;
        var viewportRatio = (float)pass.FrameContext.FullViewportSize.Width / (float)pass.FrameContext.FullViewportSize.Height;

        // FillBackground stretches the plate over the whole viewport by treating the ratios as
        // equal.
        if (plateDataModel.FillBackground)
        {
            imageRatio = viewportRatio;
        }

        if (imageRatio > viewportRatio)
        {
            aspectMatrix.b.Y *= viewportRatio / imageRatio;
        }

        if (viewportRatio > imageRatio)
        {
            aspectMatrix.a.X *= imageRatio / viewportRatio;
        }

        // When the image ratio matches the current camera's aspect ratio within 0.001, the
        // letterbox scaling is discarded; for example a 16:9 image with a 16:9 camera fills even a
        // 4:3 viewport.
        if (Math.Abs(imageRatio - strategy.SimpleCurrents.CurrentCamera.AspectRatio.x / strategy.SimpleCurrents.CurrentCamera.AspectRatio.y) < 0.001f)
        {
            aspectMatrix = Matrix34.Identity;
        }

        // BackplateScale is applied after every other adjustment, so it also scales a plate that
        // fills the viewport.
        aspectMatrix.a.X *= plateDataModel.BackplateScale.X;
        aspectMatrix.b.Y *= plateDataModel.BackplateScale.Y;

        return true;
    }

    /// <summary>
    /// Looks up the foreground plate texture, applies combined operations and white balance as the
    /// backplate does, and hands the usage to ShowTextureAsForegroundPlate; returns without drawing
    /// when there is no texture or it is not a texture wrapper.
    /// </summary>
    private void BuildForegroundPlate(IProjectDrawingStrategy strategy, IDrawingPass pass, IForegroundPlateDataModel? foregroundPlateDataModel)
    {
        if (foregroundPlateDataModel!.Texture == null)
        {
            return;
        }

        var r = strategy.AssetAccessor.GetAsset(foregroundPlateDataModel.Texture);
        if (r is not ITextureWrapper textureWrapper)
        {
            return;
        }

        var texOps = TextureOperations.CombineTextureOperations(foregroundPlateDataModel.Texture.TextureOperations, foregroundPlateDataModel.TextureOperations);

        if (pass.FrameContext.DrawingSettings.EnableWhiteBalance)
        {
            var currentCamera = strategy.SimpleCurrents.CurrentCamera;
            texOps.GammaCorrection *= currentCamera.GammaCorrection;
            texOps.Amplification /= currentCamera.OutputBrightness;
        }

        var textureUsage = this.BuildTextureUsageForTexture(textureWrapper, foregroundPlateDataModel.Texture.AssetHandle, texOps, foregroundPlateDataModel.Texture.TextureSettings);

        // textureUsage is non-null here because textureWrapper is non-null.
        ShowTextureAsForegroundPlate(strategy, pass, textureUsage!, foregroundPlateDataModel.FrontplateScale);
    }

    /// <summary>
    /// Fits the texture to the viewport the same way as ShowTextureAsBackplate without fitToWhole,
    /// then applies the plate scale.
    /// </summary>
    private void ShowTextureAsForegroundPlate(IProjectDrawingStrategy strategy, IDrawingPass pass, ITextureUsage textureUsage, Float2 scale)
    {
        var aspectMatrix = Matrix34.Identity;

        var imageRatio = (float)textureUsage.Resolution.X / textureUsage.Resolution.Y;
        var viewportRatio = (float)pass.FrameContext.FullViewportSize.Width / (float)pass.FrameContext.FullViewportSize.Height;

        if (imageRatio > viewportRatio)
        {
            aspectMatrix.b.Y *= viewportRatio / imageRatio;
        }
        if (viewportRatio > imageRatio)
        {
            aspectMatrix.a.X *= imageRatio / viewportRatio;
        }

        aspectMatrix.a.X *= scale.X;
        aspectMatrix.b.Y *= scale.Y;
        // Sets the quad's Z axis scale to 0.95, where the backplate leaves it at 1.
        aspectMatrix.c.Z = 0.95f;

        var d = new Drawable
        {
            Material = this.toolKit.WhiteMaterial,
            MeshWrapper = this.toolKit.ScreenQuad,
            WorldMatrix = aspectMatrix,
            UseLocalLighting = false,
            DrawState = { EnableDepthTest = false, EnableCuttingPlanes = false },
            TextureUsageSet = new TextureUsageSet
            {
                DiffuseSurfaceMap = textureUsage
            }
        };

        // The same texture usage serves as transparency map, so the plate's transparency comes
        // from the image itself.
        d.TextureUsageSet.TransparencyMap = d.TextureUsageSet.DiffuseSurfaceMap;

        _ = pass.DrawList.AddDrawable(d, null, DrawableSubListCategories.ForegroundPlate);
    }

    /// <summary>
    /// Wraps a texture with its construction info for drawing; a null texture gives null, and an
    /// asset handle that is not an ImageHandle becomes a null ImageHandle.
    /// </summary>
    private ITextureUsage? BuildTextureUsageForTexture(ITextureWrapper? atw, IAssetHandle? assetHandle, TextureOperations texops, TextureSettings texSet)
    {
        if (atw == null)
        {
            return null;
        }

        var returnTextureUsage = new AssetTextureWrapperUsage(this.deviceAdapterContext.TextureAssetStorage);

        var textureConstructionInfo = new TextureConstructionInfo
        {
            ImageHandle = assetHandle as ImageHandle,
            TextureSettings = texSet,
            TextureOperations = texops
        };

        returnTextureUsage.Initialize(atw, textureConstructionInfo);
        return returnTextureUsage;
    }

    /// <summary>
    /// Releases every cached mesh and sun-sky texture and the shared ground plane; the next draw
    /// rebuilds them through AcquireNodeData and the lazy ground plane creation.
    /// </summary>
    private void FlushData()
    {
        foreach (var data in this.nodeData.Values)
        {
            CleanEntry(data);
        }

        this.nodeData.Clear();

        if (this.groundPlane != null)
        {
            this.groundPlane.Dispose();
            this.groundPlane = null;
        }
    }

    /// <summary>
    /// Disposes and nulls each resource, so calling it again on the same entry finds nothing left
    /// to dispose.
    /// </summary>
    private static void CleanEntry(BackgroundNodeData data)
    {
        if (data.GumDropMesh != null)
        {
            data.GumDropMesh.Dispose();
            data.GumDropMesh = null;
        }

        if (data.SphereMesh != null)
        {
            data.SphereMesh.Dispose();
            data.SphereMesh = null;
        }

        data.SunSkyTexture?.Dispose();
        data.SunSkyTexture = null;
    }

    private void DeviceContextDeviceDisposing(object? sender, EventArgs eventArgs)
    {
        this.FlushData();
    }

    private void DeviceContextDeviceLost(object? sender, EventArgs eventArgs)
    {
        this.FlushData();
    }

    /// <summary>
    /// Only a cleaning request that includes mesh data flushes the caches; other VRAM cleaning
    /// leaves them.
    /// </summary>
    private void DeviceContextCleaningVram(object? sender, CleaningVramEventArgs eventArgs)
    {
        if (eventArgs.CleanMeshData)
        {
            this.FlushData();
        }
    }

    #region IDisposable Support

    private bool _disposedValue;

    /// <summary>
    /// The flag makes repeated Dispose calls do nothing, and unsubscribing before flushing means no
    /// device event reaches this instance after disposal.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!this._disposedValue)
        {
            if (disposing)
            {
                this.deviceContext.DeviceDisposingEvent -= DeviceContextDeviceDisposing;
                this.deviceContext.DeviceLostEvent -= DeviceContextDeviceLost;
                this.deviceContext.CleaningVram -= DeviceContextCleaningVram;
                this.FlushData();
            }

            this._disposedValue = true;
        }
    }

    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }

    #endregion
}
