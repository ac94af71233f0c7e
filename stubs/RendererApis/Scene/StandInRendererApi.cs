// Stand-in for the renderers behind IRendererApi (Stellar, ProRender), which are not rebuilt: one SceneStore per render context, renderers that fill frames plainly, render targets in memory; no render device is found.
using System;
using System.Collections.Generic;
using System.Threading;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Common.Interfaces.System;
using RenderingMethodEnum = Daldarix.Common.Interfaces.System.RenderingMethodEnum;

namespace Daldarix.Raytrace.RendererApis.Scene
{
    /// <summary>
    /// The common part of the stand-in renderers. The CPU is the only device: GPU queries find none, and the
    /// cluster manager connects to nothing.
    /// </summary>
    public abstract class StandInRendererApi : IRendererApi
    {
        private readonly Dictionary<string, SceneStore> scenes = new Dictionary<string, SceneStore>();
        private readonly List<StandInRenderer> renderers = new List<StandInRenderer>();
        private readonly List<string> shaderPaths = new List<string>();
        private readonly List<string> resourcePaths = new List<string>();
        private List<IGpuDevice> gpus = new List<IGpuDevice>();
        private float cpuLoad = 1f;
        private bool cpuEnabled = true;

        protected StandInRendererApi(string name, ISystemInfo systemInfo)
        {
            Name = name;
            Details = new RendererApiDetails(new NoRequirements(systemInfo));
        }

        public string Name { get; }

        public RendererApiDetails Details { get; }

        public RendererApiDriverWarningDetails WarningDetails { get; } = new RendererApiDriverWarningDetails();

        public RendererNoCpuWarningDetails NoCpuWarningDetails { get; } = new RendererNoCpuWarningDetails();

        public bool IsInitialized { get; private set; }

        public bool IsStarted { get; private set; }

        public Int2 RecommendedResolution => new Int2(1920, 1080);

        public event EventHandler RendererRecreatingRequested;

        public Configuration Configuration { get; private set; }

        public IReadOnlyList<string> ShaderPaths => shaderPaths;

        public IReadOnlyList<string> ResourcePaths => resourcePaths;

        public void Configure(Configuration configuration)
        {
            Configuration = configuration;
            cpuLoad = configuration.CpuLoad;
            cpuEnabled = configuration.CpuEnabled;
        }

        public string AddShaderPath(string shaderSearchPath)
        {
            shaderPaths.Add(shaderSearchPath);
            return shaderSearchPath;
        }

        public void AddResourcePath(string resourceSearchPath) => resourcePaths.Add(resourceSearchPath);

        public IMdlImporter MdlImporter => null;

        public Mutex RendererMutex { get; } = new Mutex();

        public IClusterManager ClusterManager { get; } = new NoClusterManager();

        public void LoadShaders()
        {
        }

        public void Initialize()
        {
            IsInitialized = true;
        }

        public void Start(bool blocking)
        {
            IsStarted = true;
        }

        /// <summary>
        /// The declared objects of a render context (null is the default context).
        /// </summary>
        public SceneStore GetScene(string contextId = null)
        {
            lock (scenes)
            {
                SceneStore store;
                if (!scenes.TryGetValue(contextId ?? string.Empty, out store))
                {
                    scenes[contextId ?? string.Empty] = store = new SceneStore();
                }

                return store;
            }
        }

        public IRenderer CreateRenderer(string scene, RenderingMethodEnum renderingMethod, bool batchedScheduling, string contextId = null)
        {
            var renderer = new StandInRenderer(GetScene(contextId), scene, renderingMethod);
            lock (renderers)
            {
                renderers.Add(renderer);
            }

            return renderer;
        }

        public ITransactionApi CreateTransaction(string contextId = null) => new StandInTransaction(GetScene(contextId));

        public ILog Logger() => LogManager.GetLogger(GetType());

        public RendererLogger RendererLogger { get; } = new RendererLogger();

        public IRenderTarget CreateRenderTarget(RenderTargetOptions options, string contextId = null) => new StandInRenderTarget(options);

        public IRenderTargetBuffer CreateRenderTargetBuffer(string contextId = null) => new StandInRenderTarget(null);

        public ITileSplitter CreateTileSplitter() => new TileSplitter();

        public void CancelAllRenders(bool quickStop)
        {
            lock (renderers)
            {
                renderers.ForEach(r => r.Cancel(quickStop));
            }
        }

        public int GetPhysicalMemory() => 0;

        public int GetCpuProcessorCount() => Environment.ProcessorCount;

        public int GetNumberOfGpus() => 0;

        public uint GetGpuIdByIndex(int index) => gpus[index].Id;

        public void SetCpuLoad(float limit) => cpuLoad = limit;

        public float GetCpuLoad() => cpuLoad;

        public void EnableCpu(bool enable) => cpuEnabled = enable;

        public bool IsCpuEnabled() => cpuEnabled;

        public IGpuDevice GetGpu(uint id) => gpus.Find(g => g.Id == id);

        public List<IGpuDevice> GetGpus() => gpus;

        public void SetGpus(List<IGpuDevice> gpus) => this.gpus = gpus ?? new List<IGpuDevice>();

        public bool SupportsDownscaling() => false;

        public bool SupportsRenderCancelling() => true;

        public bool SupportsBlendAccelerationMode() => false;

        public bool SupportsStereoRendering(RenderingMethodEnum method) => true;

        public bool SupportsToonRendering(RenderingMethodEnum method) => false;

        public bool SupportsGpuAccurate() => false;

        public bool SupportsGpuFast() => false;

        public bool SupportsGpuDenoiser(long minimumGraphicsMemory) => false;

        public bool SupportsCpuAccurate() => true;

        public bool SupportsCpuFast() => true;

        public bool SupportsCpuDenoiser() => false;

        public bool SupportsDenoiser(RenderingMethodEnum renderingMethod) => false;

        public bool IsDenoiserEnabledByDefault(RenderingMethodEnum renderingMethod) => false;

        public bool SupportsFastRenderModeWithActiveUserSettings() => true;

        public bool SupportsAccurateRenderModeWithActiveUserSettings() => true;

        public bool SupportsAccurateRenderModeWithActiveConfiguration() => true;

        public IEnumerable<RenderingMethodEnum> AvailableRenderModes => new[] { RenderingMethodEnum.Accurate, RenderingMethodEnum.Fast };

        public bool ShowRequirementEntry(IGpuInfo gpuInfo, RequirementEntry entry, RenderingMethodEnum renderMode) => false;

        public CapabilityLevel SupportsRequirementEntry(IGpuInfo gpuInfo, RequirementEntry entry, RenderingMethodEnum renderMode) => CapabilityLevel.Pass;

        public void CleanMemory(string conetxtId = null)
        {
        }

        public void Dispose()
        {
            CancelAllRenders(true);
            lock (scenes)
            {
                scenes.Clear();
            }

            IsInitialized = false;
            IsStarted = false;
        }

        private class NoRequirements : AllRequirements
        {
            public NoRequirements(ISystemInfo systemInfo)
                : base(systemInfo)
            {
            }

            protected override void DefineGpuRequirements()
            {
            }
        }

        private class TileSplitter : ATileSplitter
        {
            public TileSplitter()
                : base(0, false, false)
            {
            }
        }

        private class NoClusterManager : IClusterManager
        {
            public ClusterStatus Status => ClusterStatus.NotConnected;

            public event EventHandler<EventArgs> StatusChanged;

            public bool Connect(string address, int port, bool gpuRender) => false;

            public IDisposable GetRenderer() => null;

            public void Disconnect()
            {
            }

            public void Dispose()
            {
            }
        }
    }
}
