/*
 * Finds every GPU resource that a pass sequence still needs, creates those resources with progress
 * reporting, then binds DirectX meshes onto each drawable and tells every pass its data is loaded.
 * The resources are meshes, textures, swap chains and WPF interop images.
 * BuildLoadingListsFromPasses and BuildLoadingListsFromGlobalSettingRequirements fill
 * de-duplicated sets, LoadLoadingListsGPUData builds them, and AssignDirectXAssets hands out the
 * results. A DirectX out-of-memory error starts a recovery ladder in the private LoadGPUData
 * overload. That ladder flushes texture VRAM, then all VRAM, then turns on memory-control flags
 * one at a time, retrying the whole load recursively after each step. OutOfVideoMemoryEvent lets
 * subscribers stop the flushing or learn that loading gave up.
 */
using System;
using System.Collections.Generic;
using Daldarix.Common.Asset.Direct3DWrapper;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.LocalizationResources.DrawingResources;
using Daldarix.LorbeTra.Drawing.Base;
using Daldarix.LorbeTra.Drawing.ComputeExecutors;
using Daldarix.LorbeTra.Drawing.Events;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Manage;
using Daldarix.LorbeTra.Drawing.Pass;
using Daldarix.Common.Base.Types;
using SharpDX;
using SharpDX.Direct3D11;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.LorbeTra.Drawing.Low;
using Daldarix.Common.Graphics;

namespace Daldarix.LorbeTra.Drawing.PassOperation
{
    public class LoadPass : ILoadPass
    {
        private static ILog Logger = LogManager.GetLogger(typeof(LoadPass));

        private readonly IDeviceManager deviceManager;
        private readonly IToolKit toolKit;
        private readonly IMeshAssetStorage meshAssetStorage;
        private readonly IDeviceAdapterContext deviceAdapterContext;
        private readonly IWPFInteropImageManager wpfInteropImageManager;

        /// <summary>
        /// Raised only during out-of-memory recovery. At attempts 0 and 2 the handlers'
        /// AllowAttemptToFlushVram value is read afterwards, and clearing it ends the load with
        /// false. The (true, true) form is raised just before giving up, and its flag is not read.
        /// </summary>
        public event EventHandler<OutOfVideoMemoryEventArgs> OutOfVideoMemoryEvent;

        public LoadPass(IDeviceManager deviceManager, IToolKit toolKit, IMeshAssetStorage meshAssetStorage, IDeviceAdapterContext deviceAdapterContext, IWPFInteropImageManager wpfInteropImageManager)
        {
            this.deviceManager = deviceManager;
            this.wpfInteropImageManager = wpfInteropImageManager;
            this.toolKit = toolKit;
            this.meshAssetStorage = meshAssetStorage;
            this.deviceAdapterContext = deviceAdapterContext;
        }

        /// <summary>
        /// Public entry point. An empty sequence returns true without notifying any pass. Otherwise
        /// the first pass's device context is used for the whole sequence, and recovery starts at
        /// attempt 0.
        /// </summary>
        public bool LoadGPUData(IPassSequence passSequence, IProgressState progressState)
        {
            if (passSequence.Passes.Count == 0)
            {
                return true;
            }

            IDeviceContext deviceContext = passSequence.Passes[0].DeviceContext;
            return LoadGPUData(passSequence, deviceContext, 0, progressState);
        }

        /// <summary>
        /// Returns true when loading finished, possibly after retries. Returns false when a
        /// listener stopped recovery, when no memory-control flag was left to enable, or when
        /// DataLoadingBlockedException was thrown. SharpDX errors other than OutOfMemory, and all
        /// other exceptions, propagate. iterationattempt selects the recovery stage and grows as
        /// retries nest.
        /// </summary>
        private bool LoadGPUData(IPassSequence passSequence, IDeviceContext deviceContext, int iterationattempt, IProgressState progressState)
        {
            try
            {
                if (passSequence == null || passSequence.Passes.Count == 0)
                {
                    return true;
                }

                // Sets let a mesh or texture that is shared by several passes or drawables be
                // built only once. D3D images go in a list, so one entry can appear twice, but
                // LoadD3DImage skips it once its Target exists.
                var meshesToBeRebuilt = new HashSet<IMeshWrapper>();
                var texturesToBeRebuilt = new HashSet<ITextureUsage>();
                var swapchainsToBeRebuilt = new HashSet<SwapChainEntry>();
                var d3dImageEntries = new List<D3DImageEntry>();

                BuildLoadingListsFromPasses(passSequence, meshesToBeRebuilt, texturesToBeRebuilt, swapchainsToBeRebuilt, d3dImageEntries);
                // Global requirements are read from the first pass's device context. The white
                // fallback textures are queued here whenever they are not yet usable.
                BuildLoadingListsFromGlobalSettingRequirements(passSequence.Passes[0].DeviceContext, texturesToBeRebuilt);


                // Nothing needs building, yet passes are still notified and meshes bound, so a
                // fully resident sequence ends in the same state. In this path OnDataLoaded runs
                // before AssignDirectXAssets.
                if (meshesToBeRebuilt.Count + texturesToBeRebuilt.Count + swapchainsToBeRebuilt.Count + d3dImageEntries.Count == 0)
                {
                    foreach (IDrawingPass pass in passSequence.Passes)
                    {
                        pass.OnDataLoaded();
                    }
                    foreach (IDrawingPass pass in passSequence.Passes)
                    {
                        AssignDirectXAssets(pass);
                    }
                    return true;
                }

                // One progress task covers the whole build. LoadLoadingListsGPUData opens nested
                // sub-tasks inside it.
                using (progressState.CreateTask(1, DrawingResource.LoadPass_Loading_GPU_Data_ProgressState))
                {
                    LoadLoadingListsGPUData(passSequence.Passes[0].DeviceContext, meshesToBeRebuilt, texturesToBeRebuilt, swapchainsToBeRebuilt, d3dImageEntries, progressState);
                }
                // Assignment follows the build, so the storage lookups find the meshes that were
                // just created.
                foreach (IDrawingPass pass in passSequence.Passes)
                {
                    AssignDirectXAssets(pass);
                }

                foreach (IDrawingPass pass in passSequence.Passes)
                {
                    pass.OnDataLoaded();
                }
                return true; //it worked

            }
            catch (SharpDXException directXException)
            {
                Logger.Error("Error from DirectX GPU Load Process", directXException);

                // Only out-of-memory is recovered. Any other DirectX error is logged and rethrown,
                // keeping its original stack.
                if (directXException.ResultCode != Result.OutOfMemory) throw;

                bool memoryReduced;
                // Example trace. An out-of-memory error at attempt 0 flushes memory and retries
                // with 1. Another one there retries with 2. At 2 listeners are asked, one flag is
                // enabled, and the retry runs with 3. Each later failure at 3 enables the next
                // flag and retries with 3 again. Each nested result bubbles up through every
                // level.
                switch (iterationattempt)
                {
                    case 0:
                        // Most likely cause
                        ConsoleOutput.Warning("Drawing.LoadPass: Out of Video Memory Detected (Trial 0). Attempting to blow away texture VRAM.");
                        Logger.Info("Trying to recover from DirectX Error (Trial 0). Cleaning Texture Memory.");

                        // The (false, false) arguments mark the first, lighter stage. A handler
                        // that clears AllowAttemptToFlushVram ends loading here before anything is
                        // freed.
                        var eventArgs = new OutOfVideoMemoryEventArgs(false, false);
                        OnOutOfVideoMemory(eventArgs);
                        if (!eventArgs.AllowAttemptToFlushVram)
                        {
                            return false;
                        }

                        // Partial cleanup with the flags as given. Attempt 1 calls CleanVram with
                        // all four flags true.
                        deviceManager.CleanVram(false, true, true, false); //Free up what we can
                        // A retry that itself returns false is reported as failure by this level.
                        if (!LoadGPUData(passSequence, deviceContext, iterationattempt + 1, progressState)) return false; //try to load again
                        // The nested retry already completed the load, so control falls through to
                        // the final return true.
                        break;
                    case 1:
                        ConsoleOutput.Warning("Drawing.LoadPass: Out of Video Memory Detected (Trial 1). Attempting to blow away all VRAM.");
                        Logger.Info("Trying to recover from DirectX Error (Trial 1). Cleaning All Video Memory.");

                        deviceManager.CleanVram(true, true, true, true); //blow it all away

                        // Enabling ReduceVideoMemoryAssetReservationSize here means the first
                        // entry in ReduceVideoMemoryUsage's list is already set. Later reductions
                        // therefore start from the second entry.
                        if (!deviceContext.IsMemoryControlEnabled(MemoryControlType.ReduceVideoMemoryAssetReservationSize))
                        {
                            deviceContext.MemoryControl |= MemoryControlType.ReduceVideoMemoryAssetReservationSize;
                        }

                        if (!LoadGPUData(passSequence, deviceContext, iterationattempt + 1, progressState)) return false; //try to load again
                        break;
                    // Attempts 2 and 3 share this code. Listeners are consulted only on first
                    // entry at 2, so repeated reductions at 3 proceed without asking again.
                    case 2:
                    case 3:
                        ConsoleOutput.Warning("Drawing.LoadPass: Out of Video Memory Detected (Trial 2). Reducing Video Memory Usage and cleaning VRAM.");
                        Logger.Info("Trying to recover from DirectX Error (Trial 2). Trying to reduce memory requirements at potential quality loss.");

                        if (iterationattempt == 2)
                        {
                            eventArgs = new OutOfVideoMemoryEventArgs(true, false);
                            OnOutOfVideoMemory(eventArgs);
                            if (!eventArgs.AllowAttemptToFlushVram)
                            {
                                return false;
                            }
                        }

                        // Enables the next memory-control flag that is not yet set. Returns false
                        // once every listed flag is already on.
                        memoryReduced = ReduceVideoMemoryUsage(deviceContext);
                        if (!memoryReduced)
                        {
                            //Give up
                            eventArgs = new OutOfVideoMemoryEventArgs(true, true);
                            OnOutOfVideoMemory(eventArgs);

                            return false;
                        }

                        // Passes 3 rather than iterationattempt + 1, so every further
                        // out-of-memory error stays in this stage. Recursion depth is bounded by
                        // the length of the flag list in ReduceVideoMemoryUsage.
                        if (!LoadGPUData(passSequence, deviceContext, 3, progressState)) return false; //try to load again
                        break;
                }
            }
            catch (DataLoadingBlockedException dataLoadingBlockedException)
            {
                // Blocked loading is not retried. It is logged at verbose level and reported to
                // the caller as false.
                ConsoleOutput.Verbose("Attempted to load object, DataLoadingBlockedException occurred");
                ConsoleOutput.Verbose("  " + dataLoadingBlockedException.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Walks the same pass, sub-list, entry and drawable nesting used when gathering. Each
        /// drawable gets a DirectX mesh wrapper from meshAssetStorage, which is the same call
        /// LoadMeshGPUData uses to create one. Instance override meshes are not gathered into the
        /// build lists and are acquired only here.
        /// </summary>
        private void AssignDirectXAssets(IDrawingPass pass)
        {
            IEnumerable<IDrawableSubList> drawableList = pass.DrawList.Lists;

            foreach (IDrawableSubList drawableSubList in drawableList)
            {
                foreach (IDrawableSubListEntry drawableSubListEntry in drawableSubList.DrawableList)
                {
                    foreach (IDrawable drawable in drawableSubListEntry.Drawables)
                    {
                        drawable.DirectXMeshWrapper = meshAssetStorage.AcquireDirectXMeshWrapper(drawable.MeshWrapper);
                        if (drawable.Instancing != null)
                        {
                            foreach (var instance in drawable.Instancing.Instances)
                            {
                                if (instance.OverrideMeshWrapper != null)
                                {
                                    instance.OverrideDirectXMeshWrapper = meshAssetStorage.AcquireDirectXMeshWrapper(instance.OverrideMeshWrapper);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Per pass, gathers: color and depth targets, the post-draw copy target, a swap chain
        /// entry without a SwapChain, new or resized D3D images, each drawable's needs, compute
        /// executor needs, and environment map overrides.
        /// </summary>
        private void BuildLoadingListsFromPasses(IPassSequence passSequence, HashSet<IMeshWrapper> meshesToBeRebuilt, HashSet<ITextureUsage> texturesToBeRebuilt, HashSet<SwapChainEntry> swapchainsToBeRebuilt, List<D3DImageEntry> d3dImageEntries)
        {
            foreach (IDrawingPass pass in passSequence.Passes)
            {
                //Render targets
                AddTextureWrapperToRebuildListIfNecessary(pass.DrawingTarget.TargetTexture, texturesToBeRebuilt);
                AddTextureWrapperToRebuildListIfNecessary(pass.DrawingTarget.DepthTexture, texturesToBeRebuilt);
                // The copy target goes through the render-target check, which only queues an
                // initialized target that has no DirectX texture. It does not test
                // IsUsableTexture.
                AddRenderTargetToRebuildListIfNecessary(pass.DrawingTarget.PostDrawCopyTarget, texturesToBeRebuilt);

                //Swapchain
                if (pass.DrawingTarget.TargetSwapChain != null && pass.DrawingTarget.TargetSwapChain.SwapChain == null)
                {
                    // Building a queued swap chain ends in CreateSwapChainForEntry, which throws
                    // NotImplementedException. LoadGPUData does not catch that exception.
                    swapchainsToBeRebuilt.Add(pass.DrawingTarget.TargetSwapChain);
                }

                //D3D Image
                if (pass.DrawingTarget.TargetD3DImage != null)
                {
                    //First time creation
                    if (pass.DrawingTarget.TargetD3DImage.Target == null)
                    {
                        d3dImageEntries.Add(pass.DrawingTarget.TargetD3DImage);
                    }
                    else
                    {
                        Texture2DDescription textureDescription = pass.DrawingTarget.TargetD3DImage.Target.Description;
                        // Example: a target created at 800x600 whose requested Resolution is now
                        // 1024x768 fails this comparison and is rebuilt.
                        Int2 currentSize = new Int2(textureDescription.Width, textureDescription.Height);

                        //Resizing
                        if (pass.DrawingTarget.TargetD3DImage.Resolution != currentSize)
                        {
                            // Disposing first leaves Target null. LoadD3DImage needs that before
                            // it will build a new target.
                            pass.DrawingTarget.TargetD3DImage.DisposeTarget();
                            d3dImageEntries.Add(pass.DrawingTarget.TargetD3DImage);
                        }
                    }
                }

                foreach (IDrawableSubList drawableSubList in pass.DrawList.Lists)
                {
                    foreach (IDrawableSubListEntry drawableSubListEntry in drawableSubList.DrawableList)
                    {
                        foreach (IDrawable drawable in drawableSubListEntry.Drawables)
                        {
                            BuildLoadingListsFromDrawable(drawable, pass, meshesToBeRebuilt, texturesToBeRebuilt);
                        }
                    }
                }
                // Compute executors add their own requirements directly into the shared sets, so
                // the sets still de-duplicate across drawables and executors.
                if (pass.DrawList.ComputeExecutors != null)
                {
                    foreach (IComputeExecutor computeExecutor in pass.DrawList.ComputeExecutors)
                    {
                        computeExecutor.BuildLoadingLists(texturesToBeRebuilt, meshesToBeRebuilt);
                    }
                }
                // Six fixed environment map slots are checked, plus one gloss map per roughness
                // entry. Each gloss map is looked up through GetGlossMap by its roughness rather
                // than read from the entry.
                if (pass.DrawingState.EnvironmentMapsOverride != null)
                {
                    AddTextureWrapperToRebuildListIfNecessary(pass.DrawingState.EnvironmentMapsOverride[EnvironmentMapTypes.DiffuseBlur], texturesToBeRebuilt);
                    AddTextureWrapperToRebuildListIfNecessary(pass.DrawingState.EnvironmentMapsOverride[EnvironmentMapTypes.Reflection], texturesToBeRebuilt);
                    AddTextureWrapperToRebuildListIfNecessary(pass.DrawingState.EnvironmentMapsOverride[EnvironmentMapTypes.SourceDownsampled128], texturesToBeRebuilt);
                    AddTextureWrapperToRebuildListIfNecessary(pass.DrawingState.EnvironmentMapsOverride[EnvironmentMapTypes.SourceDownsampled32], texturesToBeRebuilt);
                    AddTextureWrapperToRebuildListIfNecessary(pass.DrawingState.EnvironmentMapsOverride[EnvironmentMapTypes.PreFiltered], texturesToBeRebuilt);
                    AddTextureWrapperToRebuildListIfNecessary(pass.DrawingState.EnvironmentMapsOverride[EnvironmentMapTypes.BRDF], texturesToBeRebuilt);

                    foreach (IBLSpecularMapEntry glossMapEntry in pass.DrawingState.EnvironmentMapsOverride.GlossMaps)
                    {
                        AddTextureWrapperToRebuildListIfNecessary(pass.DrawingState.EnvironmentMapsOverride.GetGlossMap(glossMapEntry.Roughness), texturesToBeRebuilt);
                    }
                }
            }
        }

        /// <summary>
        /// Null targets, uninitialized targets and targets that already hold a DirectX texture are
        /// all skipped.
        /// </summary>
        private void AddRenderTargetToRebuildListIfNecessary(RenderTarget renderTarget, HashSet<ITextureUsage> texturesToBeRebuilt)
        {
            if (renderTarget != null && renderTarget.IsInitialized() && !renderTarget.HasDirectXTexture())
            {
                //Implicitly casts RenderTarget to TextureWrapper
                texturesToBeRebuilt.Add(renderTarget);
            }
        }

        /// <summary>
        /// A mesh is queued only when it has mesh data and the storage reports no valid DirectX
        /// wrapper for it. Textures are collected from bake data, the texture usage set,
        /// post-process material maps and material-specific requirements.
        /// </summary>
        private void BuildLoadingListsFromDrawable(IDrawable drawable, IDrawingPass pass, HashSet<IMeshWrapper> meshesToBeRebuilt, HashSet<ITextureUsage> texturesToBeRebuilt)
        {
            //Mesh
            if (drawable.MeshWrapper.HasMesh())
            {
                bool meshWrapperValid = meshAssetStorage.IsDirectXMeshWrapperValid(drawable.MeshWrapper);
                if (!meshWrapperValid)
                {
                    meshesToBeRebuilt.Add(drawable.MeshWrapper);
                }
            }

            //Bake Data
            if (drawable.BakeData != null)
            {
                // Each bake map is null-checked here before the helper is called. A drawable
                // without bake data adds no textures from this block.
                if (drawable.BakeData.BakedLightingAOMap != null) AddTextureWrapperToRebuildListIfNecessary(drawable.BakeData.BakedLightingAOMap, texturesToBeRebuilt);
                if (drawable.BakeData.BakedLightingSH1Map != null) AddTextureWrapperToRebuildListIfNecessary(drawable.BakeData.BakedLightingSH1Map, texturesToBeRebuilt);
                if (drawable.BakeData.BakedLightingSH2Map != null) AddTextureWrapperToRebuildListIfNecessary(drawable.BakeData.BakedLightingSH2Map, texturesToBeRebuilt);
                if (drawable.BakeData.BakedLightingSH3Map != null) AddTextureWrapperToRebuildListIfNecessary(drawable.BakeData.BakedLightingSH3Map, texturesToBeRebuilt);
                if (drawable.BakeData.BakedLightingSH4Map != null) AddTextureWrapperToRebuildListIfNecessary(drawable.BakeData.BakedLightingSH4Map, texturesToBeRebuilt);
            }

            //Material Textures
            if (drawable.TextureUsageSet != null)
            {
                AddTextureWrapperToRebuildListIfNecessary(drawable.TextureUsageSet.DiffuseSurfaceMap, texturesToBeRebuilt); 
                AddTextureWrapperToRebuildListIfNecessary(drawable.TextureUsageSet.SpecularSurfaceMap, texturesToBeRebuilt); 
                AddTextureWrapperToRebuildListIfNecessary(drawable.TextureUsageSet.MetallicMap, texturesToBeRebuilt); 
                AddTextureWrapperToRebuildListIfNecessary(drawable.TextureUsageSet.RoughnessMap, texturesToBeRebuilt); 
                AddTextureWrapperToRebuildListIfNecessary(drawable.TextureUsageSet.TransparencyMap, texturesToBeRebuilt); 
                AddTextureWrapperToRebuildListIfNecessary(drawable.TextureUsageSet.DecalTransparencyMap, texturesToBeRebuilt); 
                AddTextureWrapperToRebuildListIfNecessary(drawable.TextureUsageSet.BumpMap, texturesToBeRebuilt); 
                AddTextureWrapperToRebuildListIfNecessary(drawable.TextureUsageSet.AnisotropicMap, texturesToBeRebuilt); 
                AddTextureWrapperToRebuildListIfNecessary(drawable.TextureUsageSet.AnisotropicRotationMap, texturesToBeRebuilt); 
                AddTextureWrapperToRebuildListIfNecessary(drawable.TextureUsageSet.FlakeColorMap, texturesToBeRebuilt); 
                AddTextureWrapperToRebuildListIfNecessary(drawable.TextureUsageSet.FlakeCoverageMap, texturesToBeRebuilt); 
                AddTextureWrapperToRebuildListIfNecessary(drawable.TextureUsageSet.FlakeRoughnessMap, texturesToBeRebuilt); 
                AddTextureWrapperToRebuildListIfNecessary(drawable.TextureUsageSet.FlakeSizeMap, texturesToBeRebuilt); 
                AddTextureWrapperToRebuildListIfNecessary(drawable.TextureUsageSet.FlipFlopAmountMap, texturesToBeRebuilt); 
                AddTextureWrapperToRebuildListIfNecessary(drawable.TextureUsageSet.FlipFlopColorMap, texturesToBeRebuilt); 
                AddTextureWrapperToRebuildListIfNecessary(drawable.TextureUsageSet.ClearCoatMap, texturesToBeRebuilt); 
                AddTextureWrapperToRebuildListIfNecessary(drawable.TextureUsageSet.ClearCoatRoughnessMap, texturesToBeRebuilt); 
                AddTextureWrapperToRebuildListIfNecessary(drawable.TextureUsageSet.ClearCoatNormalMap, texturesToBeRebuilt);
                AddTextureWrapperToRebuildListIfNecessary(drawable.TextureUsageSet.EmissiveMap, texturesToBeRebuilt);
            }

            //Post Process Textures
            if (drawable.Material is PostProcessMaterial)
            {
                // Post-process materials carry three extra input textures beyond the regular usage
                // set.
                AddTextureWrapperToRebuildListIfNecessary(((PostProcessMaterial)drawable.Material).PostProcessMap, texturesToBeRebuilt);
                AddTextureWrapperToRebuildListIfNecessary(((PostProcessMaterial)drawable.Material).PostProcessLuminance, texturesToBeRebuilt);
                AddTextureWrapperToRebuildListIfNecessary(((PostProcessMaterial)drawable.Material).PostProcessAdd, texturesToBeRebuilt);
            }

            // Runs for every drawable whatever its material type. Materials that match neither
            // case add nothing.
            BuildLoadingListsFromSpecificMaterialRequirements(drawable.Material, texturesToBeRebuilt);
        }

        /// <summary>
        /// Load in system supplied textures that are required by certain materials
        /// </summary>
        /// <param name="userMaterial"></param>
        /// <param name="texturesToBeRebuilt"></param>
        private void BuildLoadingListsFromSpecificMaterialRequirements(UserMaterial userMaterial, HashSet<ITextureUsage> texturesToBeRebuilt)
        {
            // Metallic paint needs the white-noise volume only with flakes enabled, while DsPbr
            // always needs it. The set keeps a single entry if both cases ask for it.
            if (userMaterial is MetallicPaintMaterial && (((MetallicPaintMaterial)userMaterial).EnableFlakes))
                AddTextureWrapperToRebuildListIfNecessary(toolKit.WhiteNoiseVolume, texturesToBeRebuilt);
            if (userMaterial is DsPbrMaterial)
                AddTextureWrapperToRebuildListIfNecessary(toolKit.WhiteNoiseVolume, texturesToBeRebuilt);
        }

        /// <summary>
        /// Bases loading on key settings, these settings should only make small changes in rendering, this is for preferences that
        /// can't be determined by the pass or material alone
        /// </summary>
        /// <param name="deviceContext"></param>
        /// <param name="texturesToBeRebuilt"></param>
        private void BuildLoadingListsFromGlobalSettingRequirements(IDeviceContext deviceContext, HashSet<ITextureUsage> texturesToBeRebuilt)
        {
            // White-noise map is queued only when shadow quality is exactly 3 and real-time
            // performance mode is off.
            if (deviceContext.GlobalDrawingSettings.ShadowMapQuality == 3 && !deviceContext.GlobalDrawingSettings.EnableRealTimePerformanceMode)
                AddTextureWrapperToRebuildListIfNecessary(toolKit.WhiteNoiseMap, texturesToBeRebuilt);

            AddTextureWrapperToRebuildListIfNecessary(toolKit.White2DTexture, texturesToBeRebuilt);
            AddTextureWrapperToRebuildListIfNecessary(toolKit.WhiteCubeTexture, texturesToBeRebuilt);
            AddTextureWrapperToRebuildListIfNecessary(toolKit.WhiteVolumeTexture, texturesToBeRebuilt);
        }

        /// <summary>
        /// Builds in a fixed order: swap chains, D3D images, textures, then meshes. Sub-tasks are
        /// numbered across all four. Example: 1 swap chain, 0 images, 3 textures and 2 meshes give
        /// a total of 6, textures as items 2 to 4, and meshes as items 5 and 6.
        /// </summary>
        private void LoadLoadingListsGPUData(IDeviceContext deviceContext, HashSet<IMeshWrapper> meshesToBeRebuilt, HashSet<ITextureUsage> texturesToBeRebuilt, HashSet<SwapChainEntry> swapchainsToBeRebuilt, IList<D3DImageEntry> d3dImagesToBeRebuilt, IProgressState progressState)
        {
            int totalItemsToBuild = meshesToBeRebuilt.Count + texturesToBeRebuilt.Count + swapchainsToBeRebuilt.Count + d3dImagesToBeRebuilt.Count;

            if (totalItemsToBuild > 0)
            {
                int currentItem = 0;

                using (progressState.CreateTask(1, DrawingResource.LoadPass_Preparing_graphics_data_ProgressState))
                {
                    foreach (var swapchainentry in swapchainsToBeRebuilt)
                    {
                        using (progressState.CreateTask(++currentItem, totalItemsToBuild))
                        {
                            LoadSwapChain(swapchainentry, deviceContext);
                        }
                    }
                    foreach (var entry in d3dImagesToBeRebuilt)
                    {
                        using (progressState.CreateTask(++currentItem, totalItemsToBuild))
                        {
                            LoadD3DImage(entry, deviceContext);
                        }
                    }
                    foreach (var tex in texturesToBeRebuilt)
                    {
                        using (progressState.CreateTask(++currentItem, totalItemsToBuild, DrawingResource.LoadPass_Preparing_texture_data_ProgressState))
                        {
                            LoadTextureGPUData(tex, deviceContext);
                        }
                    }

                    // The loop variable casts each set element to MeshWrapper. An IMeshWrapper of
                    // another class would throw InvalidCastException here.
                    foreach (MeshWrapper mesh in meshesToBeRebuilt)
                    {
                        using (progressState.CreateTask(++currentItem, totalItemsToBuild, DrawingResource.LoadPass_Preparing_geometry_data_ProgressState))
                        {
                            LoadMeshGPUData(mesh, deviceContext);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Validity is re-checked at build time, and a mesh that already has a valid DirectX
        /// wrapper is left alone.
        /// </summary>
        private void LoadMeshGPUData(IMeshWrapper mesh, IDeviceContext deviceContext)
        {
            if (mesh.HasMesh())
            {
                bool serialized = meshAssetStorage.IsDirectXMeshWrapperValid(mesh);
                if (!serialized)
                    meshAssetStorage.AcquireDirectXMeshWrapper(mesh);
            }
        }

        /// <summary>
        /// Only builds when the usage is still not usable at build time. An entry that became
        /// usable after being queued is skipped.
        /// </summary>
        private void LoadTextureGPUData(ITextureUsage tex, IDeviceContext deviceContext)
        {
            if (!tex.IsUsableTexture())
            {
                tex.BuildTexture(deviceContext);
            }
        }

        private static void LoadSwapChain(SwapChainEntry swapchainentry, IDeviceContext deviceContext)
        {
            if (swapchainentry.SwapChain == null)
            {
                CreateSwapChainForEntry(swapchainentry, deviceContext);
            }
        }

        /// <summary>
        /// The target is built only while it is absent. A resized image reaches this point after
        /// DisposeTarget cleared it.
        /// </summary>
        private void LoadD3DImage(D3DImageEntry entry, IDeviceContext deviceContext)
        {
            if (entry.Target == null)
            {
                entry.BuildTargetsDX9Rooted(deviceContext, wpfInteropImageManager);
            }
        }


        /// <summary>
        /// Throws for every call. NotImplementedException is not a SharpDXException, so it passes
        /// through the recovery code unhandled.
        /// </summary>
        private static void CreateSwapChainForEntry(SwapChainEntry swapchainentry, IDeviceContext deviceContext)
        {
            throw new NotImplementedException("Swap chains current not supported (since we only do WPF or file output currently)");
        }


        /// <summary>
        /// Enables at most one extra flag per call, taking the first listed flag that is not yet
        /// set, and writes it back to the device context. Example: with the first two flags already
        /// on, this call adds DisableMotionBlur and returns true.
        /// </summary>
        private static bool ReduceVideoMemoryUsage(IDeviceContext deviceContext)
        {
            MemoryControlType slatedForChange = deviceContext.MemoryControl;

            MemoryControlType[] possibleValues =
                {
                    MemoryControlType.ReduceVideoMemoryAssetReservationSize, MemoryControlType.ReduceVideoMemoryCubeForEachLight, MemoryControlType.DisableMotionBlur,
                    MemoryControlType.ReduceMotionBlurQuality, MemoryControlType.DisableMotionBlurHighQualityOption,MemoryControlType.DisableDepthOfField, 
                    MemoryControlType.DisableDepthOfFieldHighQualityOption, MemoryControlType.DisableWaterHighQuality, MemoryControlType.DisableMSAASixteenSample,
                    MemoryControlType.DisableMSAASix4Sample,MemoryControlType.DisableMSAAFour16Sample, MemoryControlType.DisableSphericalHarmonicBakedLighting,
                    MemoryControlType.DisableBakedLightingMaps
                };


            foreach (MemoryControlType control in possibleValues)
            {
                if (!deviceContext.IsMemoryControlEnabled(control))
                {
                    ConsoleOutput.Warning("DrawingManager: Reducing Video Memory Usage: '" + control.ToString() + "'.");
                    slatedForChange = slatedForChange | control;
                    break;
                }
            }

            // Unchanged flags mean every listed control was already enabled, so there is nothing
            // left to reduce.
            if (slatedForChange == deviceContext.MemoryControl)
            {
                return false;
            }
            deviceContext.MemoryControl = slatedForChange;
            return true;
        }

        private void OnOutOfVideoMemory(OutOfVideoMemoryEventArgs eventArgs)
        {
            // Copying the delegate to a local first means a subscriber removed between the null
            // check and the call cannot cause a null invocation.
            var handler = OutOfVideoMemoryEvent;
            if (handler != null)
            {
                handler(this, eventArgs);
            }
        }

        /// <summary>
        /// A wrapper with a valid DirectX texture is ignored. Otherwise it is wrapped in a fresh
        /// AssetTextureWrapperUsage initialized with null extra arguments and passed on to the
        /// usage overload.
        /// </summary>
        private void AddTextureWrapperToRebuildListIfNecessary(ITextureWrapper wrapper, HashSet<ITextureUsage> set)
        {
            if (!deviceAdapterContext.TextureAssetStorage.IsDirectXTextureWrapperValid(wrapper))
            {
                var tempTextureUsageSimpleWrapper = new AssetTextureWrapperUsage(deviceAdapterContext.TextureAssetStorage);
                tempTextureUsageSimpleWrapper.Initialize(wrapper, null, null);
                AddTextureWrapperToRebuildListIfNecessary(tempTextureUsageSimpleWrapper, set);
            }
        }

        /// <summary>
        /// Null and already-usable entries are dropped. The set ignores an entry it already holds,
        /// so repeated requests queue it once.
        /// </summary>
        private void AddTextureWrapperToRebuildListIfNecessary(ITextureUsage wrapper, HashSet<ITextureUsage> set)
        {
            if (wrapper == null)
            {
                return;
            }

            if (wrapper.IsUsableTexture())
            {
                return;
            }

            set.Add(wrapper);
        }

    }
}
