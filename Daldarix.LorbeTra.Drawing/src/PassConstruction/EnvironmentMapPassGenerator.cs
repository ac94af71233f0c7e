/*
 * Collects per-frame requests for scene and model environment maps, returns the cached map set at
 * once, and later turns the queued requests into drawing passes. Each request method looks up the
 * cache entry in environment map storage, has the cube map generator build its textures, then
 * queues the request unless an equal one is already queued. GeneratePasses walks the queue twice,
 * scene requests first and model requests second, drawing six cube faces into the reflection
 * target when an entry is stale or forced, and adding filter passes on a final draw. While it
 * runs, two flags keep new requests out of the queue, and it clears the queue and both flags
 * before returning.
 */
using System;
using System.Collections.Generic;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Interfaces.Draw;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.LorbeTra.Drawing.Base;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Low;
using Daldarix.LorbeTra.Drawing.MapStorage;
using Daldarix.LorbeTra.Drawing.Pass;

namespace Daldarix.LorbeTra.Drawing.PassConstruction
{
    /// <summary>
    /// One queued request: the request methods set exactly one of the two basis-node fields, which
    /// is how GeneratePasses tells scene requests from model requests.
    /// </summary>
    internal class EnvironmentMapRequest
    {
        public SceneEnvironmentMapBasisNodes environBasisNodes;
        public ModelEnvironmentMapBasisNodes modelBasisNodes;
        public EnvironmentMapSetRequest requestedMaps;
    }

    public class EnvironmentMapPassGenerator : IEnvironmentMapPassGenerator
    {
        private readonly IPassGeneration           passGeneration;
        private readonly IGlobalDrawingSettings    globalDrawingSettings;
        private readonly IEnvironmentMapStorage    environmentMapStorage;
        private readonly ICubeMapPassGenerator     cubeMapPassGenerator;

        /// <summary>
        /// When false, both request methods and GeneratePasses return null; nothing in this class
        /// sets it to false.
        /// </summary>
        private bool                               sceneEnabled          = true;
        /// <summary>
        /// When true, both IsCurrent checks report stale, so every queued entry redraws all six
        /// faces on each GeneratePasses.
        /// </summary>
        private bool                               alwaysRenderEnvironmentMaps = false;
        /// <summary>
        /// Filled by the request methods between GeneratePasses calls and emptied at the end of
        /// each one.
        /// </summary>
        private readonly List<EnvironmentMapRequest> requests                        = new List<EnvironmentMapRequest>();

        /// <summary>
        /// True only while GeneratePasses runs; scene requests then return null instead of maps.
        /// </summary>
        private bool currentlyProcessingRequests = false;
        /// <summary>
        /// Scene requests still get their maps but are not queued, while model requests return
        /// null; GeneratePasses sets it for its own duration.
        /// </summary>
        private bool blockEnvironmentMapCreation = false;

        private bool SceneEnabled
        {
            get => sceneEnabled;
            set => sceneEnabled = value;
        }

        public bool AlwaysRenderEnvironmentMaps
        {
            get => alwaysRenderEnvironmentMaps;
            set => alwaysRenderEnvironmentMaps = value;
        }

        /// <summary>
        /// GeneratePasses always leaves this false when it returns, so a true value set from
        /// outside lasts only until the next pass generation.
        /// </summary>
        public bool BlockEnvironmentMapCreation
        {
            get => blockEnvironmentMapCreation;
            set => blockEnvironmentMapCreation = value;
        }

        public EnvironmentMapPassGenerator(IPassGeneration passGeneration,
                                            IGlobalDrawingSettings globalDrawingSettings,
                                            IEnvironmentMapStorage environmentMapStorage,
                                            ICubeMapPassGenerator cubeMapPassGenerator)
        {
            this.passGeneration = passGeneration;
            this.globalDrawingSettings = globalDrawingSettings;
            this.environmentMapStorage = environmentMapStorage;
            this.cubeMapPassGenerator = cubeMapPassGenerator;
        }

        /// <summary>
        /// Checks run in order: scene disabled, environments forced off by memory control, empty
        /// request, pass generation in progress, real-time performance mode; any of them returns
        /// null before the cache is touched.
        /// </summary>
        public IEnvironmentMapSet RequestSceneEnvironmentMaps(Guid sceneGuid, EnvironmentMapSetRequest requestedMaps, BaseFrameContext frame)
        {
            if (!sceneEnabled)
                return null;
            if (frame.DeviceContext.IsMemoryControlEnabled(MemoryControlType.ForceDisableEnvironments))
                return null;
            if (requestedMaps.IsEmpty())
                return null;
            if (currentlyProcessingRequests)
                return null;
            if (globalDrawingSettings.EnableRealTimePerformanceMode)
                return null;
            // Specular is cleared before textures are built and before the request is queued, so
            // neither the textures nor the later filter passes include it.
            if (frame.DeviceContext.IsMemoryControlEnabled(MemoryControlType.ForceDisableGlossMaps))
                requestedMaps.RequestIBLSpecular = false;

            SceneEnvironmentMapBasisNodes environBasisNodes = new SceneEnvironmentMapBasisNodes();
            environBasisNodes.SceneGuid = sceneGuid;
            // A fresh basis-nodes object holding only the scene GUID is used as the lookup key;
            // the entry's textures are built here even if the request is not queued below.
            EnvironmentMapCacheEntry entry = environmentMapStorage.GetSceneEnvironmentMapCache(environBasisNodes);
            entry.EnvironmentMaps.UseBinnedGlossMaps = globalDrawingSettings.UseGlossMappingBins;
            cubeMapPassGenerator.BuildTexturesFor(entry.EnvironmentMaps, requestedMaps, frame.DeviceContext);

            // Blocked callers still receive the map set with its textures built, but no reflection
            // rendering is scheduled for them.
            if (blockEnvironmentMapCreation)
                return entry.EnvironmentMaps;

            if (!currentlyProcessingRequests)
            {
                EnvironmentMapRequest request = new EnvironmentMapRequest();
                request.environBasisNodes = environBasisNodes;
                request.requestedMaps = requestedMaps;

                // Equal means equal basis nodes and the same four request settings; for example,
                // the same scene asked for at roughness 0.5 and then at 0.25 queues two requests.
                bool duplicate = false;
                foreach (EnvironmentMapRequest r in requests)
                {
                    // The null check skips model requests, whose scene basis nodes are unset;
                    // matching depends on the basis-nodes type's Equals, because every call builds
                    // a new instance.
                    if (r.environBasisNodes != null && request.environBasisNodes.Equals(r.environBasisNodes) &&
                        request.requestedMaps.RequestReflection == r.requestedMaps.RequestReflection &&
                        request.requestedMaps.RequestIBLSpecular == r.requestedMaps.RequestIBLSpecular &&
                        request.requestedMaps.RequestIBLDiffuse == r.requestedMaps.RequestIBLDiffuse &&
                        request.requestedMaps.IBLSpecularRoughness == r.requestedMaps.IBLSpecularRoughness)
                    {
                        duplicate = true;
                        break;
                    }
                }
                if (!duplicate)
                    requests.Add(request);
            }
            return entry.EnvironmentMaps;
        }

        /// <summary>
        /// Unlike the scene path, this does not check ForceDisableEnvironments and does return null
        /// when creation is blocked, which also covers the whole of GeneratePasses.
        /// </summary>
        public IEnvironmentMapSet RequestModelEnvironmentMaps(BaseFrameContext frame, Guid modelGuid, Float3 modelCenter, EnvironmentMapSetRequest requestedMaps)
        {
            if (!sceneEnabled)
                return null;
            if (requestedMaps.IsEmpty())
                return null;
            if (blockEnvironmentMapCreation)
                return null;
            if (globalDrawingSettings.EnableRealTimePerformanceMode)
                return null;
            if (frame.DeviceContext.IsMemoryControlEnabled(MemoryControlType.ForceDisableGlossMaps))
                requestedMaps.RequestIBLSpecular = false;

            ModelEnvironmentMapBasisNodes modelBasisNodes = new ModelEnvironmentMapBasisNodes();
            modelBasisNodes.ModelGuid = modelGuid;

            ModelEnvironmentMapCacheEntry entry = environmentMapStorage.GetModelEnvironmentMapCache(modelBasisNodes);
            // The latest request before GeneratePasses decides the center the cube camera is
            // placed at in BuildModelReflectionMap.
            entry.modelCenter = modelCenter;
            entry.EnvironmentMaps.UseBinnedGlossMaps = globalDrawingSettings.UseGlossMappingBins;
            cubeMapPassGenerator.BuildTexturesFor(entry.EnvironmentMaps, requestedMaps, frame.DeviceContext);

            if (!currentlyProcessingRequests)
            {
                EnvironmentMapRequest request = new EnvironmentMapRequest();
                request.modelBasisNodes = modelBasisNodes;
                request.requestedMaps = requestedMaps;

                bool duplicate = false;
                foreach (EnvironmentMapRequest r in requests)
                {
                    if (r.modelBasisNodes != null && request.modelBasisNodes.Equals(r.modelBasisNodes) &&
                        request.requestedMaps.RequestReflection == r.requestedMaps.RequestReflection &&
                        request.requestedMaps.RequestIBLSpecular == r.requestedMaps.RequestIBLSpecular &&
                        request.requestedMaps.RequestIBLDiffuse == r.requestedMaps.RequestIBLDiffuse &&
                        request.requestedMaps.IBLSpecularRoughness == r.requestedMaps.IBLSpecularRoughness)
                    {
                        duplicate = true;
                        break;
                    }
                }
                if (!duplicate)
                    requests.Add(request);
            }
            return entry.EnvironmentMaps;
        }

        /// <summary>
        /// Returns null when storage has no entry at that index.
        /// </summary>
        public IEnvironmentMapSet GetEnvironmentMapsByIndex(int index)
        {
            EnvironmentMapCacheEntry entry = environmentMapStorage.GetByIndex(index);
            if (entry != null)
                return entry.EnvironmentMaps;
            return null;
        }

        /// <summary>
        /// Values 0 to 4 pick fixed map types and anything else selects a gloss map by offset:
        /// which 7 asks for gloss index 2, and a negative which also falls to the default branch.
        /// </summary>
        public ITextureUsage GetEnvironmentMapByIndexAndType(int index, int which)
        {
            IEnvironmentMapSet maps = GetEnvironmentMapsByIndex(index);
            if (maps != null)
            {
                switch (which)
                {
                    case 0: return maps[EnvironmentMapTypes.Reflection];
                    case 1: return maps[EnvironmentMapTypes.SourceDownsampled128];
                    case 2: return maps[EnvironmentMapTypes.SourceDownsampled32];
                    case 3: return maps[EnvironmentMapTypes.DiffuseBlur];
                    case 4: return maps[EnvironmentMapTypes.SHData];
                    default: return maps.GetGlossMapByIndex(which - 5);
                }
            }
            return null;
        }

        /// <summary>
        /// Returns null when the scene is disabled, without touching the queue or flags.
        /// </summary>
        public IPassSequence GeneratePasses(BaseFrameContext frame)
        {
            if (!sceneEnabled)
                return null;

            // Setting both flags first means any request made while the loops run is turned away
            // and leaves the queue alone.
            currentlyProcessingRequests = true;
            blockEnvironmentMapCreation = true;

            IPassSequence passes = new PassSequence();

            // Count is re-read each iteration, so a request that HandleSceneRequest appends during
            // this loop is handled again within the same loop.
            for (int a = 0; a < requests.Count; a++)
            {
                EnvironmentMapRequest emr = requests[a];
                if (emr.environBasisNodes != null)
                {
                    SceneEnvironmentMapCacheEntry entry = environmentMapStorage.GetSceneEnvironmentMapCache(emr.environBasisNodes);
                    HandleSceneRequest(frame, emr, entry, passes);
                }
            }

            // Runs after every scene request, so all scene reflection and filter passes come
            // before model passes in the returned sequence.
            for (int a = 0; a < requests.Count; a++)
            {
                EnvironmentMapRequest emr = requests[a];
                if (emr.modelBasisNodes != null)
                {
                    ModelEnvironmentMapCacheEntry entry = environmentMapStorage.GetModelEnvironmentMapCache(emr.modelBasisNodes);
                    HandleModelRequest(frame, emr, entry, passes);
                }
            }

            // Also drops forced requests that were re-queued and already handled a second time
            // above.
            requests.Clear();
            currentlyProcessingRequests = false;
            blockEnvironmentMapCreation = false;
            return passes;
        }

        /// <summary>
        /// On a final draw with ForceRenderAgain set, the first handling rebuilds and filters, then
        /// clears the flag, marks the entry invalidated and re-queues it; the second handling sees
        /// Invalidated, rebuilds and filters again, and does not re-queue. On a non-final draw the
        /// flag stays set, so the next call rebuilds once more.
        /// </summary>
        private void HandleModelRequest(BaseFrameContext frame, EnvironmentMapRequest emr, ModelEnvironmentMapCacheEntry modelEnvironmentMapCacheEntry, IPassSequence passes)
        {
            if (!ModelReflectionIsCurrent(frame, modelEnvironmentMapCacheEntry) || modelEnvironmentMapCacheEntry.ForceRenderAgain)
            {
                MakeModelReflectionEntryCurrent(frame, modelEnvironmentMapCacheEntry);
                BuildModelReflectionMap(frame, modelEnvironmentMapCacheEntry, passes);
                // The version is raised when the passes are queued, before they are executed.
                modelEnvironmentMapCacheEntry.EnvironmentMaps.IncrementMapVersion(EnvironmentMapTypes.Reflection);
            }

            if (frame.FinalDraw)
            {
                IPassSequence mapGenerationPasses = cubeMapPassGenerator.GenerateFilterPasses(modelEnvironmentMapCacheEntry.EnvironmentMaps, frame, emr.requestedMaps);
                // Any non-null result is appended, including an empty sequence, which adds
                // nothing.
                if (mapGenerationPasses != null)
                    passes.Passes.AddRange(mapGenerationPasses.Passes);

                if (modelEnvironmentMapCacheEntry.ForceRenderAgain)
                {
                    modelEnvironmentMapCacheEntry.ForceRenderAgain = false;
                    modelEnvironmentMapCacheEntry.Invalidated = true;
                    requests.Add(emr);
                }
            }
        }

        private void HandleSceneRequest(BaseFrameContext frame, EnvironmentMapRequest emr, SceneEnvironmentMapCacheEntry sceneEnvironmentMapCacheEntry, IPassSequence passes)
        {
            if (!SceneReflectionIsCurrent(frame, sceneEnvironmentMapCacheEntry) || sceneEnvironmentMapCacheEntry.ForceRenderAgain)
            {
                MakeSceneReflectionEntryCurrent(frame, sceneEnvironmentMapCacheEntry);
                BuildSceneReflectionMap(frame, sceneEnvironmentMapCacheEntry, passes);
                sceneEnvironmentMapCacheEntry.EnvironmentMaps.IncrementMapVersion(EnvironmentMapTypes.Reflection);
            }

            if (frame.FinalDraw)
            {
                // Filter passes are requested with the settings of this particular request, so the
                // same entry queued with different roughness gets filtered once per request.
                IPassSequence mapGenerationPasses = cubeMapPassGenerator.GenerateFilterPasses(sceneEnvironmentMapCacheEntry.EnvironmentMaps, frame, emr.requestedMaps);
                if (mapGenerationPasses != null && mapGenerationPasses.Passes.Count > 0)
                    passes.Passes.AddRange(mapGenerationPasses.Passes);

                if (sceneEnvironmentMapCacheEntry.ForceRenderAgain)
                {
                    sceneEnvironmentMapCacheEntry.ForceRenderAgain = false;
                    sceneEnvironmentMapCacheEntry.Invalidated = true;
                    requests.Add(emr);
                }
            }
        }

        /// <summary>
        /// An entry is stale when rendering is always forced or its Invalidated flag is set; the
        /// frame argument plays no part in the result.
        /// </summary>
        private bool ModelReflectionIsCurrent(BaseFrameContext frame, ModelEnvironmentMapCacheEntry entry)
        {
            if (alwaysRenderEnvironmentMaps)
                return false;
            if (entry.Invalidated)
                return false;
            return true;
        }

        private bool SceneReflectionIsCurrent(BaseFrameContext frame, SceneEnvironmentMapCacheEntry entry)
        {
            if (alwaysRenderEnvironmentMaps)
                return false;
            if (entry.Invalidated)
                return false;
            return true;
        }

        /// <summary>
        /// Invalidated is cleared as soon as the build passes are queued, so the entry counts as
        /// current before those passes are drawn.
        /// </summary>
        private static void MakeModelReflectionEntryCurrent(BaseFrameContext frame, ModelEnvironmentMapCacheEntry entry)
        {
            entry.Invalidated = false;
        }

        private static void MakeSceneReflectionEntryCurrent(BaseFrameContext frame, SceneEnvironmentMapCacheEntry entry)
        {
            entry.Invalidated = false;
        }

        /// <summary>
        /// Queues six passes, one per cube face, reading a value of 0 to 5 as a face; each face
        /// draws with local lighting data for the model, clears to transparent black and uses the
        /// model GUID as camera GUID.
        /// </summary>
        private void BuildModelReflectionMap(BaseFrameContext frame, ModelEnvironmentMapCacheEntry entry, IPassSequence passes)
        {
            Float3 center = entry.modelCenter;
            for (int a = 0; a < 6; a++)
            {
                entry.EnvironmentMaps.CreateRenderTarget(EnvironmentMapTypes.Reflection, frame.DeviceContext);
                DrawingPass pass = new DrawingPass(frame, passGeneration, DrawingPassTypes.EnvironmentMap);
                pass.DrawingCamera.SetCubeFaceMode(center, (CubeMapFaceEnum)a);
                pass.DrawingCamera.CameraGuid = entry.SourceNodes.ModelGuid;

                pass.DrawingTarget.ClearColor = new Color4(0, 0, 0, 0);
                pass.DrawingTarget.EnableClearColor = true;
                pass.DrawingTarget.EnableClearDepth = true;
                // The as-cast yields null when the reflection map is not a RenderTarget.
                pass.DrawingTarget.SetCubeRenderTarget(entry.EnvironmentMaps[EnvironmentMapTypes.Reflection] as RenderTarget, (CubeMapFaceEnum)a, true);
                frame.DrawingStrategy.BuildLocalLightingEnvironmentPassData(pass, entry.SourceNodes.ModelGuid);
                passes.Passes.Add(pass);
            }
        }

        /// <summary>
        /// The cube camera sits at a fixed point two units up the Y axis, draws scene objects only,
        /// and mip maps are built once each face has been drawn.
        /// </summary>
        private void BuildSceneReflectionMap(BaseFrameContext frame, SceneEnvironmentMapCacheEntry entry, IPassSequence passes)
        {
            Float3 center = new Float3(0.0f, 2.0f, 0.0f);
            for (int a = 0; a < 6; a++)
            {
                entry.EnvironmentMaps.CreateRenderTarget(EnvironmentMapTypes.Reflection, frame.DeviceContext);
                DrawingPass pass = new DrawingPass(frame, passGeneration, DrawingPassTypes.EnvironmentMap);
                pass.DrawingCamera.SetCubeFaceMode(center, (CubeMapFaceEnum)a);
                pass.DrawingCamera.CameraGuid = entry.SourceNodes.SceneGuid;

                pass.DrawingTarget.ClearColor = new Color4(90, 90, 90, 0);
                pass.DrawingTarget.EnableClearColor = true;
                pass.DrawingTarget.EnableClearDepth = true;
                pass.DrawingTarget.SetCubeRenderTarget(entry.EnvironmentMaps[EnvironmentMapTypes.Reflection] as RenderTarget, (CubeMapFaceEnum)a, true);
                pass.DrawingTarget.PostDrawBuildMipMaps = true;
                pass.DrawingState.SceneObjectsOnly = true;
                frame.DrawingStrategy.BuildEnvironmentPassData(pass, entry.SourceNodes.SceneGuid);
                passes.Passes.Add(pass);
            }
        }

        /// <summary>
        /// Passes loading straight to storage; the returned set is not queued for rendering.
        /// </summary>
        public IEnvironmentMapSet LoadPrebuiltEnvironment(string p, IDeviceContext deviceContext, IProgressState progressState)
        {
            return environmentMapStorage.LoadPrebuiltEnvironment(p, deviceContext, progressState);
        }

        /// <summary>
        /// Passes straight to storage, which receives the current frame count and the age threshold
        /// unchanged.
        /// </summary>
        public void FlushAgedGlossMaps(int currentframecount, int agethreshold)
        {
            environmentMapStorage.FlushAgedGlossMaps(currentframecount, agethreshold);
        }

        /// <summary>
        /// Event handler that empties every cached environment map once a project is initialized.
        /// </summary>
        public void OnProjectInitialized(object sender, EventArgs eventArgs)
        {
            environmentMapStorage.FlushAll();
        }
    }
}
