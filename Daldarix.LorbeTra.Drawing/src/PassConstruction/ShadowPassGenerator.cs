/*
 * Builds the render passes that fill per-light shadow maps. While the scene is drawn,
 * RequestShadowMap queues one request per light ID and hands back that light's cached shadow map
 * set. GeneratePasses later drains the queue and, for each light whose cache entry is stale,
 * places the shadow camera (GenerateLightMatrix) and emits passes for it. A light gets either six
 * cube-face passes, or one or more 2D depth and color passes plus an optional edge-filter pass.
 * Two flags set during GeneratePasses stop requests from being queued and stop maps from being
 * handed out. Cache entries record the accumulation frame and sample point they were drawn for, so
 * repeat requests can be skipped.
 */
using System;
using System.Collections.Generic;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.LorbeTra.Drawing.Base;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Low;
using Daldarix.LorbeTra.Drawing.MapStorage;
using Daldarix.LorbeTra.Drawing.Pass;
using Daldarix.LorbeTra.Drawing.Shader.Base;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Graphics.Interfaces.Draw;
using Daldarix.Common.Graphics.Material;
using static Daldarix.Common.Graphics.Material.MaterialDescription;

namespace Daldarix.LorbeTra.Drawing.PassConstruction
{
    public partial class ShadowPassGenerator : IShadowPassGenerator
    {
        private readonly IPassGeneration passGeneration ;
        private readonly IGlobalDrawingSettings globalDrawingSettings ;
        private readonly IToolKit toolKit ;
        private readonly IShadowMapStorage shadowMapStorage ;
        /// <summary>
        /// When true, ShadowMapIsCurrent reports every entry as stale, so a light's map is redrawn
        /// on every request.
        /// </summary>
        private readonly bool alwaysRenderShadowMaps ;
        /// <summary>
        /// True only inside GeneratePasses. While set, RequestShadowMap adds nothing to requests,
        /// so the list stays fixed while it is walked and then cleared.
        /// </summary>
        private bool currentlyProcessingRequests ;
        /// <summary>
        /// True only inside GeneratePasses. While set, RequestShadowMap returns null, so no caller
        /// gets a map whose passes are still being built.
        /// </summary>
        private bool blockShadowMapCreation ;

        /// <summary>
        /// Setting this false makes both RequestShadowMap and GeneratePasses return null at once.
        /// </summary>
        public bool
        ShadowEnabled {
            get {
                return shadowEnabled;
            }
            set {
                shadowEnabled = value;
            }
        }

        /// <summary>
        /// Returns null when shadows are off, real-time performance mode is on, or the device
        /// context forces shadows off. Otherwise it queues the light for the next GeneratePasses
        /// call and returns the cached set. That set's maps are filled by the passes GeneratePasses
        /// builds for this request.
        /// </summary>
        public IShadowMapSet
        RequestShadowMap(ILightData lightData, IDeviceContext deviceContext)
        {
            if (!shadowEnabled) {
                return null;
            }
            if (globalDrawingSettings.EnableRealTimePerformanceMode) {
                return null ;
            }
            if (deviceContext.IsMemoryControlEnabled(Common.Interfaces.Framework.MemoryControlType.ForceDisableShadows)) {
                return null ;
            }

            // The entry is acquired before the queue and block checks, so the storage holds an
            // entry for this light even when null is returned below.
            var cacheEntry = shadowMapStorage.AcquireCacheEntry(lightData) ;

            if (!currentlyProcessingRequests) {
                var request = new ShadowMapRequest() ;
                request.lightData = lightData ;
                var alreadyInserted = false ;
                // Requests are deduplicated by LightID with a linear scan, and the first request
                // for an ID wins. If light A is requested twice in a frame, one request is kept,
                // and the lightData of the second call is dropped.
                foreach (var storedRequest in requests) {
                    if (storedRequest.lightData.LightID == request.lightData.LightID) {
                        alreadyInserted = true ;
                        break ;
                    }
                }
                if (!alreadyInserted) {
                    requests.Add(request) ;
                }
            }
            // Reached only while GeneratePasses runs. The entry was still acquired above.
            if (blockShadowMapCreation) {
                return null ;
            }

            return cacheEntry.ShadowMapSet ;
        }

        private bool shadowEnabled = true ;
        /// <summary>
        /// Pending requests in arrival order. RequestShadowMap fills this list, and GeneratePasses
        /// consumes and clears it.
        /// </summary>
        private readonly List<ShadowMapRequest> requests = new List<ShadowMapRequest>() ;

        public ShadowPassGenerator(
                IPassGeneration passGeneration,
                IGlobalDrawingSettings globalDrawingSettings,
                IToolKit toolKit,
                IShadowMapStorage shadowMapStorage)
        {
            this.shadowMapStorage = shadowMapStorage ;
            this.passGeneration = passGeneration ;
            this.globalDrawingSettings = globalDrawingSettings ;
            this.toolKit = toolKit ;
        }

        /// <summary>
        /// Returns null when shadows are disabled, and then leaves the queue untouched. Otherwise
        /// it concatenates the passes of every queued request in queue order. An empty queue gives
        /// an empty PassSequence, not null.
        /// </summary>
        public
        IPassSequence GeneratePasses(BaseFrameContext frame)
        {
            if (!shadowEnabled) {
                return null ;
            }
            // Both flags are raised before the loop and lowered only after the clear. Requests
            // made during generation are then neither queued nor served.
            currentlyProcessingRequests = true ;
            blockShadowMapCreation = true ;

            var passSequence = new PassSequence() ;
            for (var index = 0; index < requests.Count; index++) {
                var request = requests[index] ;
                passSequence.Passes.AddRange(
                    GenerateShadowPasses(
                            frame,
                            request.lightData).Passes) ;
            }
            // Each queued request produces passes once. Lights must request again before the next
            // GeneratePasses call.
            requests.Clear() ;
            blockShadowMapCreation = false ;
            currentlyProcessingRequests = false ;

            return passSequence ;
        }

        /// <summary>
        /// Builds passes only when the entry is stale. The entry is marked current either way, so a
        /// second request for the same light in the same accumulation frame, with the same sample
        /// point, yields an empty sequence.
        /// </summary>
        private IPassSequence
        GenerateShadowPasses(
            BaseFrameContext frame,
            ILightData lightData)
        {
            var cacheEntry = shadowMapStorage.AcquireCacheEntry(lightData) ;
            var passSequence = new PassSequence() ;

            if (!ShadowMapIsCurrent(frame, cacheEntry)) {
                var mainPasses = GenerateMainShadowPass(frame, cacheEntry) ;
                passSequence.Passes.AddRange(mainPasses.Passes) ;
            }

            SetShadowMapToCurrent(frame, cacheEntry) ;

            return passSequence ;
        }

        /// <summary>
        /// Any one of these conditions makes the map stale. Environment-sample lights are always
        /// redrawn. A set where both the 2D depth map and the cube map are null has never been
        /// built. A changed sample point means the jittered eye position has moved.
        /// </summary>
        private bool
        ShadowMapIsCurrent(BaseFrameContext frame, LightNodeShadowMapCacheEntry entry)
        {
            if (entry.AccumFrame != frame.AccumulationFrame) {
                return false ;
            }
            if (entry.LightData.LightType == LightType.EnvironmentSample) {
                return false ;
            }
            if (entry.ShadowMapSet.NormalShadowMap.OpaqueDepthMap == null &&
                entry.ShadowMapSet.CubeShadowMap.CubeMap == null) {
                return false ;
            }
            if (entry.LightData.LightSamplePoint != entry.LightSamplePoint) {
                return false ;
            }
            if (alwaysRenderShadowMaps) {
                return false ;
            }
            if (entry.Invalidated) {
                return false ;
            }
            return true ;
        }

        /// <summary>
        /// Records the state that ShadowMapIsCurrent compares on the next request, and clears the
        /// invalidation flag.
        /// </summary>
        private void
        SetShadowMapToCurrent(BaseFrameContext frame, LightNodeShadowMapCacheEntry entry)
        {
            entry.AccumFrame = frame.AccumulationFrame ;
            entry.LightSamplePoint = entry.LightData.LightSamplePoint ;
            entry.Invalidated = false ;
        }

        /// <summary>
        /// Sets up a base pass whose draw list comes from the drawing strategy for this light.
        /// GenerateLightMatrix then uses that list to place the shadow camera. After that, biases
        /// and textures are chosen per light type. Light types not listed below get null.
        /// </summary>
        private IPassSequence
        GenerateMainShadowPass(BaseFrameContext frame, LightNodeShadowMapCacheEntry entry)
        {
            var drawingPass = new DrawingPass(frame, passGeneration, DrawingPassTypes.ShadowMap) ;
            drawingPass.DrawingState.AllowTransparency = false ;
            drawingPass.DrawingState.ShadowDepthPass = true ;
            drawingPass.DrawingTarget.EnableClearColor = true ;
            drawingPass.DrawingTarget.EnableClearDepth = true ;

            frame.DrawingStrategy.BuildShadowPassData(drawingPass, entry.LightData.LightID) ;

            GenerateLightMatrix(entry, drawingPass) ;

            // NearPlane was just computed by GenerateLightMatrix, so this choice reflects the
            // current geometry. Example: light 4 units from a sphere of radius 2 gives near 4 - 2
            // - 0.1 = 1.9, below 2, so a cube map is used. At 10 units, near is 7.9 and a single
            // perspective 2D map is used.
            if (entry.LightData.LightType == LightType.Point ||
                entry.LightData.LightType == LightType.Cylinder) {
                if (entry.ShadowMapSet.NormalShadowMap.NearPlane < 2.0f) {
                    drawingPass.DrawingState.DepthBias =
                        globalDrawingSettings.DistanceShadowDepthBias ;
                    drawingPass.DrawingState.SlopeScaleDepthBias =
                        globalDrawingSettings.DistanceSlopeScaleDepthBias ;
                    entry.ShadowMapSet.UseCubeMap = true ;
                    entry.ShadowMapSet.BuildCubeShadowMapTexture() ;
                    // The cube path builds its own six passes and never reaches the colored-shadow
                    // or edge-pass steps.
                    return GenerateCubicalMainShadowPass(frame, entry, drawingPass) ;
                } else {
                    drawingPass.DrawingState.DepthBias =
                        globalDrawingSettings.ShadowDepthBias ;
                    drawingPass.DrawingState.SlopeScaleDepthBias =
                        globalDrawingSettings.ShadowSlopeScaleDepthBias ;
                    entry.ShadowMapSet.UseCubeMap = false ;
                    entry.ShadowMapSet.BuildShadowMapTexture() ;
                    if (globalDrawingSettings.EnableColoredShadows &&
                        !globalDrawingSettings.EnableRealTimePerformanceMode) {
                        entry.ShadowMapSet.BuildShadowMapTransparencyDepthTexture() ;
                        entry.ShadowMapSet.BuildShadowMapTransparencyColorTexture() ;
                    }
                    return GenerateNormalMainShadowPass(frame, entry, drawingPass) ;
                }
            } else if (entry.LightData.LightType == LightType.Spot ||
                entry.LightData.LightType == LightType.Disc ||
                entry.LightData.LightType == LightType.Rectangle) {
                // Spot, disc and rectangle lights scale the shared perspective biases up. A
                // ShadowDepthBias of 0.001 becomes 0.005 here, and the slope-scale bias is
                // multiplied by 7.
                drawingPass.DrawingState.DepthBias =
                    globalDrawingSettings.ShadowDepthBias * 5.0f ;
                drawingPass.DrawingState.SlopeScaleDepthBias =
                    globalDrawingSettings.ShadowSlopeScaleDepthBias * 7.0f ;
                entry.ShadowMapSet.UseCubeMap = false ;
                entry.ShadowMapSet.BuildShadowMapTexture() ;
                if (globalDrawingSettings.EnableColoredShadows &&
                    !globalDrawingSettings.EnableRealTimePerformanceMode) {
                    entry.ShadowMapSet.BuildShadowMapTransparencyDepthTexture() ;
                    entry.ShadowMapSet.BuildShadowMapTransparencyColorTexture() ;
                }
                return GenerateNormalMainShadowPass(frame, entry, drawingPass) ;
            } else if (entry.LightData.LightType == LightType.Directional ||
                       entry.LightData.LightType == LightType.EnvironmentSample) {
                // Directional and environment-sample lights use their own orthographic bias
                // settings.
                drawingPass.DrawingState.DepthBias =
                    globalDrawingSettings.OrthoShadowDepthBias ;
                drawingPass.DrawingState.SlopeScaleDepthBias =
                    globalDrawingSettings.OrthoSlopeScaleDepthBias ;
                entry.ShadowMapSet.UseCubeMap = false ;
                entry.ShadowMapSet.BuildShadowMapTexture() ;
                if (globalDrawingSettings.EnableColoredShadows &&
                    !globalDrawingSettings.EnableRealTimePerformanceMode) {
                    entry.ShadowMapSet.BuildShadowMapTransparencyDepthTexture() ;
                    entry.ShadowMapSet.BuildShadowMapTransparencyColorTexture() ;
                }
                return GenerateNormalMainShadowPass(frame, entry, drawingPass) ;
            }
            return null;
        }

        /// <summary>
        /// With colored shadows on, the base pass's drawables are split into three passes: opaque
        /// depth, transparent depth and transparent color, each into its own map. Without colored
        /// shadows, the base pass alone renders opaque depth. The edge pass, when enabled, is
        /// appended last.
        /// </summary>
        private IPassSequence
        GenerateNormalMainShadowPass(
            BaseFrameContext frame,
            LightNodeShadowMapCacheEntry entry,
            DrawingPass drawingPass)
        {
            var passSequence = new PassSequence() ;
            if (globalDrawingSettings.EnableColoredShadows &&
                !globalDrawingSettings.EnableRealTimePerformanceMode) {
                var opaquesPass = new DrawingPass(frame, passGeneration, DrawingPassTypes.ShadowMap) ;
                drawingPass.DrawList.CopyDrawablesInto(opaquesPass.DrawList) ;
                // Copies the biases and the shadow-depth flag from the base pass before the pass
                // parameters are applied.
                opaquesPass.DrawingState.CopyFrom(drawingPass.DrawingState) ;
                // Opaque depth is drawn with the transparent and decal categories removed.
                RemoveTransparentsFrom(opaquesPass) ;
                SetNormalMainShadowPassParameters(frame, entry, opaquesPass) ;
                opaquesPass.DrawingTarget.SetRenderTarget(entry.ShadowMapSet.NormalShadowMap.OpaqueDepthMap, true) ;

                passSequence.Passes.Add(opaquesPass) ;

                var transparentsPass = new DrawingPass(frame, passGeneration, DrawingPassTypes.ShadowMap) ;
                drawingPass.DrawList.CopyDrawablesInto(transparentsPass.DrawList) ;
                transparentsPass.DrawingState.CopyFrom(drawingPass.DrawingState) ;
                // Transparent depth keeps everything except the Opaques sublist.
                RemoveOpaquesFrom(transparentsPass) ;
                SetNormalMainShadowPassParameters(frame, entry, transparentsPass) ;
                transparentsPass.DrawingTarget.SetRenderTarget(entry.ShadowMapSet.NormalShadowMap.TransparentDepthMap, true) ;

                passSequence.Passes.Add(transparentsPass) ;

                // Unlike the two depth passes above, this pass does not copy the base pass state,
                // so its biases and ShadowDepthPass flag are not set here.
                var transparentsColorPass = new DrawingPass(frame, passGeneration, DrawingPassTypes.ShadowMap) ;
                drawingPass.DrawList.CopyDrawablesInto(transparentsColorPass.DrawList) ;
                transparentsColorPass.DrawingState.ShadowColorPass = true ;
                // Blend result = source × destination color + 0, so each transparent multiplies
                // the target color. The target is cleared to white, so with no transparents it
                // stays 1.0. One 0.5 grey surface leaves 0.5, and two leave 0.25.
                transparentsColorPass.DrawingState.EnableBlendingOverrides = true ;
                transparentsColorPass.DrawingState.OverrideBlendOperation =
                    BlendOperation.Add ;
                transparentsColorPass.DrawingState.OverrideDestinationBlend =
                    BlendOption.Zero ;
                transparentsColorPass.DrawingState.OverrideSourceBlend =
                    BlendOption.DestinationColor ;
                RemoveOpaquesFrom(transparentsColorPass) ;
                SetNormalMainShadowPassParameters(frame, entry, transparentsColorPass) ;
                transparentsColorPass.DrawingTarget.SetRenderTarget(entry.ShadowMapSet.NormalShadowMap.TransparentColorMap, true) ;

                passSequence.Passes.Add(transparentsColorPass) ;
            } else {
                SetNormalMainShadowPassParameters(frame, entry, drawingPass) ;
                drawingPass.DrawingTarget.SetRenderTarget(entry.ShadowMapSet.NormalShadowMap.OpaqueDepthMap, true) ;
                passSequence.Passes.Add(drawingPass) ;
            }

            // Added after the depth passes because the edge pass reads OpaqueDepthMap, which those
            // passes write.
            if (globalDrawingSettings.ShadowMapQuality > 1 &&
                !globalDrawingSettings.EnableRealTimePerformanceMode) {
                passSequence.Passes.Add(GenerateNormalShadowEdgePass(frame, entry)) ;
            }

            return passSequence;
        }

        /// <summary>
        /// Copies the camera values that GenerateLightMatrix stored on NormalShadowMap onto a pass.
        /// Both the field of view and the ortho height are copied whatever the camera type. The
        /// clear color is white.
        /// </summary>
        private static void
        SetNormalMainShadowPassParameters(
            BaseFrameContext frame,
            LightNodeShadowMapCacheEntry entry,
            IDrawingPass drawingPass)
        {
            drawingPass.DrawingTarget.ClearColor = Color4.White ;
            drawingPass.DrawingTarget.EnableClearDepth = true ;
            drawingPass.DrawingTarget.EnableClearColor = true ;
            drawingPass.DrawingCamera.CameraGuid = entry.LightData.LightID ;
            drawingPass.DrawingCamera.ViewFrustum.ViewMatrix =
                entry.ShadowMapSet.NormalShadowMap.ViewMatrix ;
            // Only these five types get a perspective camera. Every other type, directional and
            // environment sample included, gets an orthographic one.
            if (entry.LightData.LightType == LightType.Point ||
                entry.LightData.LightType == LightType.Spot ||
                entry.LightData.LightType == LightType.Cylinder ||
                entry.LightData.LightType == LightType.Disc ||
                entry.LightData.LightType == LightType.Rectangle) {
                drawingPass.DrawingCamera.ViewFrustum.CameraType =
                    CameraTypes.Perspective ;
            } else {
                drawingPass.DrawingCamera.ViewFrustum.CameraType =
                    CameraTypes.Ortho ;
            }
            drawingPass.DrawingCamera.ViewFrustum.PerspectiveVFov =
                entry.ShadowMapSet.NormalShadowMap.PerspectiveVFov ;
            drawingPass.DrawingCamera.ViewFrustum.OrthoHeight =
                entry.ShadowMapSet.NormalShadowMap.OrthoHeight ;
            drawingPass.DrawingCamera.ViewFrustum.NearPlane =
                entry.ShadowMapSet.NormalShadowMap.NearPlane ;
            drawingPass.DrawingCamera.ViewFrustum.FarPlane =
                entry.ShadowMapSet.NormalShadowMap.FarPlane ;
            // The aspect ratio is fixed at 1, matching the single OrthoHeight and vertical field
            // of view used for both axes.
            drawingPass.DrawingCamera.ViewFrustum.AspectRatio = 1.0f ;
            drawingPass.DrawingCamera.BlockDistanceRecalculation = true ;
        }

        /// <summary>
        /// Emits six passes, one per cube face, for face indices 0 to 5, all centered on the eye
        /// point GenerateLightMatrix stored. Each face receives a full copy of the source draw list
        /// and the source biases. Unlike the 2D path, the clear color is black and the distance
        /// flag is set.
        /// </summary>
        private IPassSequence
        GenerateCubicalMainShadowPass(
            BaseFrameContext frame,
            LightNodeShadowMapCacheEntry entry,
            IDrawingPass sourceDrawingPass)
        {
            var passSequence = new PassSequence() ;

            var lightPoint = entry.LightEyePoint ;

            var index = 0;
            for (index = 0; index < 6; index++) {
                var drawingPass = new DrawingPass(frame, passGeneration, DrawingPassTypes.ShadowMap) ;

                drawingPass.DrawingState.DepthBias =
                    sourceDrawingPass.DrawingState.DepthBias ;
                drawingPass.DrawingState.SlopeScaleDepthBias =
                    sourceDrawingPass.DrawingState.SlopeScaleDepthBias ;
                drawingPass.DrawingState.ShadowDepthPass = true ;
                drawingPass.DrawingState.ShadowPassDistance = true ;

                drawingPass.DrawingCamera.SetCubeFaceMode(lightPoint, (CubeMapFaceEnum)index) ;
                drawingPass.DrawingCamera.CameraGuid = entry.LightData.LightID ;
                drawingPass.DrawingTarget.ClearColor = Color4.Black ;
                drawingPass.DrawingTarget.EnableClearDepth = true ;
                drawingPass.DrawingTarget.EnableClearColor = true ;

                drawingPass.DrawingTarget.SetCubeRenderTarget(
                        entry.ShadowMapSet.CubeShadowMap.CubeMap,
                        (CubeMapFaceEnum)index,
                        true) ;
                sourceDrawingPass.DrawList.CopyDrawablesInto(drawingPass.DrawList) ;

                passSequence.Passes.Add(drawingPass) ;
            }
            return passSequence ;
        }

        /// <summary>
        /// Builds the edge texture and a pass that draws one screen quad with the edge filter
        /// material. The material reads OpaqueDepthMap and writes EdgeMap, so this pass must follow
        /// the opaque depth pass.
        /// </summary>
        private DrawingPass
        GenerateNormalShadowEdgePass(BaseFrameContext frame, LightNodeShadowMapCacheEntry entry)
        {
            entry.ShadowMapSet.BuildShadowMapEdgeTexture() ;

            var drawingPass = new DrawingPass(frame, passGeneration, DrawingPassTypes.ShadowMap) ;

            drawingPass.DrawingTarget.ClearColor = Color4.Black ;
            drawingPass.DrawingTarget.EnableClearColor = true ;
            drawingPass.DrawingTarget.EnableClearDepth = true ;
            drawingPass.DrawingTarget.SetRenderTarget(
                    entry.ShadowMapSet.NormalShadowMap.EdgeMap, true) ;
            drawingPass.DrawingCamera.BlockDistanceRecalculation = true ;
            entry.ShadowMapSet.EdgeFilterMaterial.PostProcessFilter =
                PostProcessFilterEnum.PACK_10_TO_15_CONVOLVITY ;
            entry.ShadowMapSet.EdgeFilterMaterial.PostProcessMap =
                entry.ShadowMapSet.NormalShadowMap.OpaqueDepthMap ;
            // Identity transform, empty GUIDs and the two-dimensional sublist make this a plain
            // full-screen draw with no scene objects.
            drawingPass.DrawList.AddDrawable(
                    entry.ShadowMapSet.EdgeFilterMaterial,
                    toolKit.ScreenQuad,
                    Matrix34.Identity,
                    null,
                    null,
                    false,
                    Guid.Empty,
                    Guid.Empty,
                    new DrawState(),
                    DrawableSubListCategories.TwoDimensional) ;

            return drawingPass ;
        }

        /// <summary>
        /// Clears the five transparency sorting categories, opaque decals, and the five
        /// transparent-decal categories. Opaques and any category not named here remain.
        /// </summary>
        private static void
        RemoveTransparentsFrom(IDrawingPass drawingPass)
        {
            drawingPass.DrawList.ClearObjectsIn(
                    DrawableSubListCategories.GetTransparencySubListCategory(
                            TransparencySortingOrder.BlendingTransparent)) ;
            drawingPass.DrawList.ClearObjectsIn(
                    DrawableSubListCategories.GetTransparencySubListCategory(
                            TransparencySortingOrder.AdditiveTransparent)) ;
            drawingPass.DrawList.ClearObjectsIn(
                    DrawableSubListCategories.GetTransparencySubListCategory(
                            TransparencySortingOrder.FullBlack)) ;
            drawingPass.DrawList.ClearObjectsIn(
                    DrawableSubListCategories.GetTransparencySubListCategory(
                            TransparencySortingOrder.AlphaChannelTransparent)) ;
            drawingPass.DrawList.ClearObjectsIn(
                    DrawableSubListCategories.GetTransparencySubListCategory(
                            TransparencySortingOrder.GreyScaleBlackTransparent)) ;

            drawingPass.DrawList.ClearObjectsIn(
                    DrawableSubListCategories.OpaqueDecals) ;
            drawingPass.DrawList.ClearObjectsIn(
                DrawableSubListCategories.GetTransparentDecalSubListCategory(
                        TransparencySortingOrder.BlendingTransparent)) ;
            drawingPass.DrawList.ClearObjectsIn(
                    DrawableSubListCategories.GetTransparentDecalSubListCategory(
                            TransparencySortingOrder.AdditiveTransparent)) ;
            drawingPass.DrawList.ClearObjectsIn(
                    DrawableSubListCategories.GetTransparentDecalSubListCategory(
                            TransparencySortingOrder.FullBlack)) ;
            drawingPass.DrawList.ClearObjectsIn(
                    DrawableSubListCategories.GetTransparentDecalSubListCategory(
                            TransparencySortingOrder.AlphaChannelTransparent)) ;
            drawingPass.DrawList.ClearObjectsIn(
                    DrawableSubListCategories.GetTransparentDecalSubListCategory(
                            TransparencySortingOrder.GreyScaleBlackTransparent)) ;
        }

        /// <summary>
        /// Clears only the Opaques sublist, so decals and other categories remain in the
        /// transparent passes.
        /// </summary>
        private static void
        RemoveOpaquesFrom(IDrawingPass drawingPass)
        {
            drawingPass.DrawList.ClearObjectsIn(DrawableSubListCategories.Opaques) ;
        }

        /// <summary>
        /// Places the shadow camera from the bounds of the pass's draw list and stores the eye
        /// point, view matrix, projection type and near/far planes on the entry. Spot, point and
        /// their area variants offset the eye by LightSamplePoint on a per-frame tangent basis.
        /// </summary>
        private static void
        GenerateLightMatrix(LightNodeShadowMapCacheEntry entry, IDrawingPass drawingPass)
        {
            if (entry.LightData.LightType == LightType.Directional ||
                entry.LightData.LightType == LightType.EnvironmentSample) {
                //The directional light will at it's farthest placemnet 'light directions'
                //from the farthest point in the object's bounding sphere. It will still
                //enclose the entire object in an orthographic projection
                var boundingBox = drawingPass.DrawList.GenerateOverallBoundingBox() ;
                // An inverted box means the draw list gave no bounds. A unit cube around the
                // origin is used instead.
                if (boundingBox.IsInverted()) {
                    boundingBox.min = new Float3(-1.0f, -1.0f, -1.0f) ;
                    boundingBox.max = new Float3(1.0f, 1.0f, 1.0f) ;
                }

                // For these light types, LightPosition is treated as a direction vector, not a
                // point.
                var direction = entry.LightData.LightPosition ;

                var tangent =
                    SamplingPatterns.StratifiedPerpendicular(
                            drawingPass.FrameContext.AccumulationFrame,
                            direction) ;
                var bitangent = Float3.Cross(direction, tangent) ;

                direction = direction.Normalize() ;

                // The perpendicular vector depends on the accumulation frame, so the ortho
                // camera's up axis rotates from frame to frame.
                tangent =
                    SamplingPatterns.StratifiedPerpendicular(
                            drawingPass.FrameContext.AccumulationFrame,
                            direction) ;
                bitangent = Float3.Cross(direction, tangent) ;

                // The eye sits one axial radius out from the box center along the direction, and
                // the far plane is twice that. Example: if the axial radius along direction is 1,
                // the eye is 1 unit from the center and the depth range 0..2 spans the box.
                var scalar = boundingBox.CalculateAxialRadius(direction) ;
                var xWidth = boundingBox.CalculateAxialRadius(tangent) ;
                var yHeight = boundingBox.CalculateAxialRadius(bitangent) ;

                var boxCenter = boundingBox.GetCenter();

                entry.LightEyePoint = boxCenter + direction * scalar ;

                entry.ShadowMapSet.NormalShadowMap.CameraType =
                    CameraTypes.Ortho ;
                entry.ShadowMapSet.NormalShadowMap.ViewMatrix =
                    Matrix34.LookAtView(
                            entry.LightEyePoint,
                            boxCenter,
                            tangent.Normalize()) ;
                // The larger extent is used so the square view covers both tangent and bitangent
                // spans.
                entry.ShadowMapSet.NormalShadowMap.OrthoHeight =
                    Math.Max(xWidth, yHeight);
                entry.ShadowMapSet.NormalShadowMap.NearPlane = 0.0f ;
                entry.ShadowMapSet.NormalShadowMap.FarPlane = scalar * 2.0f ;
            } else if (entry.LightData.LightType == LightType.Point ||
                       entry.LightData.LightType == LightType.Cylinder) {
                var overallBoundingSphere = drawingPass.DrawList.GenerateOverallBoundingSphere() ;
                // An empty draw list falls back to a unit sphere at the origin.
                if (overallBoundingSphere.IsInverted) {
                    overallBoundingSphere.Center =
                            new Float3(0.0f, 0.0f, 0.0f) ;
                    overallBoundingSphere.Radius = 1.0f ;
                }

                var lightPosition = entry.LightData.LightPosition ;
                var sphereCenter = overallBoundingSphere.Center ;

                var direction = (sphereCenter - lightPosition).Normalize() ;

                var tangent =
                        SamplingPatterns.StratifiedPerpendicular(
                                drawingPass.FrameContext.AccumulationFrame,
                                direction) ;
                var bitangent = Float3.Cross(direction, tangent) ;

                // LightSamplePoint shifts the eye within the plane perpendicular to the
                // light-to-sphere direction. Because ShadowMapIsCurrent compares this point, a new
                // sample forces a redraw.
                lightPosition +=
                        tangent * entry.LightData.LightSamplePoint.X +
                        bitangent * entry.LightData.LightSamplePoint.Y ;

                entry.LightEyePoint = lightPosition ;

                entry.ShadowMapSet.NormalShadowMap.ViewMatrix =
                        Matrix34.LookAtView(lightPosition, sphereCenter, tangent) ;

                var objectSphereRadius = overallBoundingSphere.Radius ;
                var lightDistance =
                        Float3.Subtract(lightPosition, sphereCenter).Magnitude() ;
                // The field of view is the cone just enclosing the sphere. Example: radius 2 at
                // distance 4 gives asin(0.5) × 2 = π/3, about 60 degrees.
                var vFov = (float)Math.Asin(objectSphereRadius / lightDistance) * 2.0f ;

                entry.ShadowMapSet.NormalShadowMap.CameraType =
                    CameraTypes.Perspective ;
                entry.ShadowMapSet.NormalShadowMap.PerspectiveVFov = vFov ;
                // A 0.1 margin on each side of the sphere's depth range. Example: distance 4 and
                // radius 2 give near 1.9 and far 6.1.
                entry.ShadowMapSet.NormalShadowMap.NearPlane =
                        lightDistance - objectSphereRadius - 0.1f ;
                entry.ShadowMapSet.NormalShadowMap.FarPlane =
                        lightDistance + objectSphereRadius + 0.1f ;
            } else if (entry.LightData.LightType == LightType.Spot ||
                        entry.LightData.LightType == LightType.Rectangle ||
                        entry.LightData.LightType == LightType.Disc) {
                var overallBoundingSphere = drawingPass.DrawList.GenerateOverallBoundingSphere() ;
                if (overallBoundingSphere.IsInverted) {
                    overallBoundingSphere.Center =
                            new Float3(0.0f, 0.0f, 0.0f) ;
                    overallBoundingSphere.Radius = 1.0f ;
                }

                var lightPosition = entry.LightData.LightPosition ;
                var sphereCenter = overallBoundingSphere.Center ;
                var lightFocus = entry.LightData.LightFocus ;
                var lightDirection = entry.LightData.LightDirection ;

				// The tangent basis is built around the spot direction, not the light-to-sphere
				// direction, and both vectors are normalized.
				var tangent =
						SamplingPatterns.StratifiedPerpendicular(
								drawingPass.FrameContext.AccumulationFrame,
								lightDirection).Normalize() ;
				var bitangent = Float3.Cross(lightDirection, tangent).Normalize() ;

				lightPosition +=
						tangent * entry.LightData.LightSamplePoint.X +
						bitangent * entry.LightData.LightSamplePoint.Y ;

                entry.LightEyePoint = lightPosition ;

                // The camera looks at LightFocus, while the near and far planes still come from
                // the bounding sphere.
                entry.ShadowMapSet.NormalShadowMap.ViewMatrix =
                        Matrix34.LookAtView(lightPosition, lightFocus, tangent) ;

                var objectSphereRadius = overallBoundingSphere.Radius ;
                var lightDistance =
                        Float3.Subtract(lightPosition, sphereCenter).Magnitude() ;

                entry.ShadowMapSet.NormalShadowMap.CameraType = CameraTypes.Perspective ;
                // SpotLightMaxAngle is doubled into the full vertical field of view.
                entry.ShadowMapSet.NormalShadowMap.PerspectiveVFov =
                    entry.LightData.SpotLightMaxAngle * 2.0f ;
                // Near is clamped to at least 0.4. Example: distance 1 and radius 2 give -1.1,
                // which becomes 0.4, and far is 3.1.
                entry.ShadowMapSet.NormalShadowMap.NearPlane =
                        Math.Max(lightDistance - objectSphereRadius - 0.1f, 0.4f) ;
                entry.ShadowMapSet.NormalShadowMap.FarPlane =
                        lightDistance + objectSphereRadius + 0.1f ;
            }
        }
    }
}
