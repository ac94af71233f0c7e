/*
 * Entry point to a rendering backend. It has configuration, shader and resource search paths,
 * shader loading, initialization and start steps. It acts as a factory for renderers,
 * transactions, render targets, buffers and tile splitters; all of these but the tile splitter
 * take an optional contextId. It also reports hardware (memory, CPU count, GPUs), sets CPU load
 * and GPU selection, and answers capability queries about render modes, denoisers and requirement
 * entries.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Exceptions;
using Daldarix.Common.Base.Types.Interfaces;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Common.Interfaces.System;
using RenderingMethodEnum = Daldarix.Common.Interfaces.System.RenderingMethodEnum;

namespace Daldarix.Common.Interfaces.Raytrace
{
    [Obfuscation(Exclude = true)]
    public interface IRendererApi : IDisposable
    {
        string Name { get; }

        RendererApiDetails Details { get; }

        RendererApiDriverWarningDetails WarningDetails { get; }

        RendererNoCpuWarningDetails NoCpuWarningDetails { get; }

        bool IsInitialized { get; }

        Base.Types.Int2 RecommendedResolution { get; }

        /// <summary>
        /// RendererRecreatingRequested is a plain EventHandler with no extra data.
        /// </summary>
        event EventHandler RendererRecreatingRequested;

        void Configure(Configuration configuration);

        /// <summary>
        /// AddShaderPath returns a string, while AddResourcePath returns nothing.
        /// </summary>
        string AddShaderPath(string shaderSearchPath);

        void AddResourcePath(string resourceSearchPath);

        IMdlImporter MdlImporter { get; }
        /// <summary>
        /// RendererMutex is a System.Threading.Mutex handed out to callers, so it can be waited on
        /// and released outside this object.
        /// </summary>
        Mutex RendererMutex { get; }
        IClusterManager ClusterManager { get; }

        void LoadShaders();

        //Library initialization

        void Initialize();

        //Device creation and management
        void Start(bool blocking);


        //Factory methods
        IRenderer CreateRenderer(string scene, RenderingMethodEnum renderingMethod, bool batchedScheduling, string contextId = null);

        ITransactionApi CreateTransaction(string contextId = null);

        ILog Logger();

        RendererLogger RendererLogger { get; }

        IRenderTarget CreateRenderTarget(RenderTargetOptions options, string contextId = null);

        IRenderTargetBuffer CreateRenderTargetBuffer(string contextId = null);

        ITileSplitter CreateTileSplitter();

        /// <summary>
        /// CancelAllRenders takes the same quickStop flag as IRenderer.Cancel.
        /// </summary>
        void CancelAllRenders(bool quickStop);

        int GetPhysicalMemory();
        int GetCpuProcessorCount();
        int GetNumberOfGpus();
        /// <summary>
        /// GetGpuIdByIndex turns a GPU index into the uint id type that GetGpu takes.
        /// </summary>
        uint GetGpuIdByIndex(int index);

        void SetCpuLoad(float limit);
        float GetCpuLoad();

        void EnableCpu(bool enable);
        bool IsCpuEnabled();

        IGpuDevice GetGpu(uint id);

        List<IGpuDevice> GetGpus();

        /// <summary>
        /// SetGpus takes the same List of IGpuDevice type that GetGpus returns.
        /// </summary>
        void SetGpus(List<IGpuDevice> gpus);

        bool SupportsDownscaling();
        bool SupportsRenderCancelling();
        bool SupportsBlendAccelerationMode();
        /// <summary>
        /// Stereo, toon and general denoiser support depend on the rendering method passed in; GPU
        /// denoiser support depends on a minimum graphics memory value.
        /// </summary>
        bool SupportsStereoRendering(RenderingMethodEnum method);
        bool SupportsToonRendering(RenderingMethodEnum method);
        bool SupportsGpuAccurate();
        bool SupportsGpuFast();
        bool SupportsGpuDenoiser(long minimumGraphicsMemory);
        bool SupportsCpuAccurate();
        bool SupportsCpuFast();
        bool SupportsCpuDenoiser();
        bool SupportsDenoiser(RenderingMethodEnum renderingMethod);
        bool IsDenoiserEnabledByDefault(RenderingMethodEnum renderingMethod);
        /// <summary>
        /// These three checks test fast or accurate mode against the active user settings or the
        /// active configuration, apart from the plain GPU and CPU checks above.
        /// </summary>
        bool SupportsFastRenderModeWithActiveUserSettings();
        bool SupportsAccurateRenderModeWithActiveUserSettings();
        bool SupportsAccurateRenderModeWithActiveConfiguration();
        IEnumerable<RenderingMethodEnum> AvailableRenderModes { get; }

        /// <summary>
        /// Requirement entries are judged per GPU info and render mode: one method says whether to
        /// show an entry, the other grades support as a CapabilityLevel.
        /// </summary>
        bool ShowRequirementEntry(IGpuInfo gpuInfo, RequirementEntry entry, RenderingMethodEnum renderMode);
        CapabilityLevel SupportsRequirementEntry(IGpuInfo gpuInfo, RequirementEntry entry, RenderingMethodEnum renderMode);

        // memory cleanup
        void CleanMemory(string conetxtId = null);
    }
}
