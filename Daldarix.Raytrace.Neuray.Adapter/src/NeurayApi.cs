/*
 * Wraps the native renderer library behind the IIrayApi interface. Configuration, search paths,
 * shader loading and start-up calls go straight to NativeMethods, and the class also creates
 * renderers, transactions and render targets. Every renderer it creates stays in a list until that
 * renderer raises Disposing, so CancelAllRenders and Dispose can reach all live renderers. A touch
 * counter lets renderers notice a shared change and re-render from scratch. Configure must run
 * before CreateRenderer, because the stored configuration is read there. Dispose releases
 * renderers, then the cached cluster manager and MDL importer, then shuts the native API down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Interfaces.Neuray;
using Daldarix.Common.Interfaces.Raytrace.Data;
using RenderTargetOptions = Daldarix.Common.Interfaces.Raytrace.RenderTargetOptions;
using RenderTargetType = Daldarix.Common.Interfaces.Raytrace.RenderTargetType;
namespace Daldarix.Raytrace.Neuray.Adapter
{
    // ReSharper disable once InconsistentNaming
    public class NeurayApi : IIrayApi
    {
        /// <summary>
        /// One logger is shared by all instances because the field is static.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger();


        public NeurayApi()
        {
        }

        /// <summary>
        /// Guards Dispose so the native shutdown runs at most once per instance.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Set by Configure and read by CreateRenderer to seed each new renderer's options.
        /// </summary>
        private Configuration configuration;
        private IClusterManager _clusterManager;
        private IMdlImporter _mdlImporter;
        /// <summary>
        /// Change counter raised by Touch. Each NeurayRenderer keeps its own copy and compares it
        /// in GetDirty, so a renderer whose copy lags behind invalidates on its next Render.
        /// </summary>
        private int touches;
        public event EventHandler Touched;

        /// <summary>
        /// Runs only when Dispose was never called. With disposing false the renderer list is left
        /// alone, but the cluster manager, the importer and the native API are still shut down.
        /// </summary>
        ~NeurayApi()
        {
            Dispose(false);
        }

        public void Touch()
        {
            // Any increase, for example from 3 to 4, makes each renderer's next GetDirty return
            // true once.
            touches++;
            Touched?.Invoke(this, null);
        }

        public int GetTouches()
        {
            return touches;
        }

        public void Dispose()
        {
            Dispose(true);
            // The finalizer is suppressed because shutdown has already run.
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            using (log.Scope())
            {
                if (!disposed)
                {
                    // Renderers are disposed only on an explicit Dispose. The loop walks a copy of
                    // the list because each renderer's Disposing handler, added in CreateRenderer,
                    // removes that renderer from renderers, and changing the live list would break
                    // the enumeration.
                    if (disposing)
                    {
                        // ReSharper disable once LoopCanBeConvertedToQuery
                        foreach (var item in renderers.ToList())
                        {
                            item.Dispose();
                        }
                    }

                    using (log.Scope("Api_Shutdown"))
                    {
                        // The manager and importer are released before Api_Shutdown, and their
                        // fields are cleared after release.
                        if (_clusterManager != null)
                        {
                            _clusterManager.Dispose();
                            _clusterManager = null;
                        }
                        if (_mdlImporter != null)
                        {
                            _mdlImporter.Dispose();
                            _mdlImporter = null;
                        }
                        NativeMethods.Api_Shutdown();
                    }
                    disposed = true;
                }
            }
        }

        #region IRendererPoolApi Members

        public string Name => "iray";

        public void Configure(Configuration configuration)
        {
            this.configuration = configuration;
            // The configuration is handed to native code in its struct form; the managed object is
            // kept as well for CreateRenderer.
            NativeMethods.Api_Configure(configuration.ToStruct());
        }

        public void AddShaderPath(string shaderSearchPath)
        {
            NativeMethods.Api_AddShaderPath(shaderSearchPath);
        }

        public void AddResourcePath(string resourceSearchPath)
        {
            NativeMethods.Api_AddResourcePath(resourceSearchPath);
        }

        public void LoadShaders()
        {
            NativeMethods.Api_LoadShaders();
        }

        public void InitializeNeuray()
        {
            using (log.Scope())
            {
                NativeMethods.Api_InitializeNeuray();
                var commandLineArgs = Environment.GetCommandLineArgs();
                // Flags are matched case-insensitively by prefix, so "-NoLeak" and "-noleaks" both
                // count. "-noleak" is checked first and wins if both flags are given. With neither
                // flag, Api_SetAllowLeaks is not called.
                if (commandLineArgs.Any(s => s.ToLowerInvariant().StartsWith("-noleak")))
                {
                    NativeMethods.Api_SetAllowLeaks(false);
                }
                else if (commandLineArgs.Any(s => s.ToLowerInvariant().StartsWith("-leak")))
                {
                    NativeMethods.Api_SetAllowLeaks(true);
                }
            }
        }

        public void Start(bool blocking)
        {
            NativeMethods.Api_Start(blocking);
        }

        public INeurayRenderer CreateRenderer(string scene, string rendererType, bool batching, string contextId = null)
        {
            using (log.Scope())
            {
                // The renderer gets this API so it can read the touch counter in GetDirty.
                var renderer = new NeurayRenderer(scene, rendererType, batching, this);
                // Options from the configuration are applied to every new renderer; configuration
                // must already have been set by Configure.
                if (configuration.RendererOptions != null)
                {
                    foreach (var keyValuePair in configuration.RendererOptions)
                    {
                        renderer.SetOption(keyValuePair.Key, keyValuePair.Value);
                    }
                }

                renderers.Add(renderer);
                // Removal on Disposing keeps the list limited to live renderers. NeurayRenderer
                // raises this event after its worker thread has stopped and before its native
                // renderer is released.
                renderer.Disposing += (a, b) => { renderers.Remove(renderer); };
                return renderer;

            }
        }

        public ITransactionApi CreateTransaction(string contextId = null)
        {
            // Each call opens a new native transaction and wraps it together with this API.
            return new TransactionApi(NativeMethods.Api_CreateTransaction(), this);
        }

        private readonly NeurayLogger logger = new NeurayLogger();
        private readonly List<INeurayRenderer> renderers = new List<INeurayRenderer>();

        public NeurayLogger Logger => logger;

        public IRenderTarget CreateRenderTarget(RenderTargetOptions options, string contextId = null)
        {
            // Unknown target types fall back to an LDR target instead of failing.
            switch (options.Type)
            {
                case RenderTargetType.Ldr: return new RenderTargetLDR();
                case RenderTargetType.Hdr: return new RenderTargetHDR();
                case RenderTargetType.Label: return new RenderTargetLabel();
                case RenderTargetType.Alpha: return new RenderTargetAlpha();
                case RenderTargetType.Depth: return new RenderTargetDepth();
                default:
                    return new RenderTargetLDR(); ;
            }
        }

        public IRenderTargetBuffer CreateRenderTargetBuffer(string contextId = null)
        {
            return new RenderTargetBuffer();
        }

        public void CancelAllRenders(bool quickStop)
        {
            // ReSharper disable once LoopCanBeConvertedToQuery
            foreach (var renderer in renderers)
            {
                // Each live renderer is cancelled in list order, with quickStop passed through
                // unchanged.
                renderer.Cancel(quickStop);
            }
        }

        public bool CanChangeRenderDevice()
        {
            // Always reports true; the actual switch happens in ChangeRenderDevice.
            return true;
        }

        public void ChangeRenderDevice(bool enableGpu, bool enableCpu)
        {
            NativeMethods.Api_ChangeRenderDevice(enableGpu, enableCpu);
        }

        /// <summary>
        /// Fetched from native code on first access and cached until Dispose releases it.
        /// </summary>
        public IClusterManager ClusterManager
        {
            get
            {
                if (_clusterManager == null)
                {
                    _clusterManager = NativeMethods.Api_GetClusterManager();
                }
                return _clusterManager;
            }
        }

        /// <summary>
        /// Cached lazily in the same way as ClusterManager, and released in Dispose.
        /// </summary>
        public IMdlImporter MdlImporter
        {
            get
            {
                if (_mdlImporter == null)
                {
                    _mdlImporter = NativeMethods.Api_MdlImporter();
                }
                return _mdlImporter;
            }
        }

        public int GetPhysicalMemory()
        {
            return NativeMethods.Api_GetPhysicalMemory();
        }

        public int GetCpuProcessourCount()
        {
            return NativeMethods.Api_GetCpuProcessourCount();
        }

        public int GetNumberOfGpus()
        {
            return NativeMethods.Api_GetNumberOfGpus();
        }

        public void SetCpuLoad(float limit)
        {
            NativeMethods.Api_SetCpuLoad(limit);
        }

        public float GetCpuLoad()
        {
            return NativeMethods.Api_GetCpuLoad();
        }

        public void EnableCpu(string renderer, bool enable)
        {
            NativeMethods.Api_EnableCpu(renderer, enable);
        }

        public bool IsCpuEnabled(string renderer)
        {
            return NativeMethods.Api_IsCpuEnabled(renderer);
        }

        public uint GetHighestGpuId()
        {
            return NativeMethods.Api_GetHighestGpuId();
        }

        public void EnableGpu(uint index, string renderer, bool enable)
        {
            NativeMethods.Api_EnableGpu(index, renderer, enable);
        }

        public bool IsGpuEnabled(uint index, string renderer)
        {
            return NativeMethods.Api_IsGpuEnabled(index, renderer);
        }

        public void GetGpuName(uint index, out string name)
        {
            IntPtr namePtr;
            NativeMethods.Api_GetGpuName(index, out namePtr);
            // Converts the native ANSI string pointer to a managed string; a zero pointer gives
            // null.
            name = Marshal.PtrToStringAnsi(namePtr);
        }

        public int GetGpuProcessourCount(uint index)
        {
            return NativeMethods.Api_GetGpuProcessourCount(index);
        }

        public long GetGpuMemorySize(uint index)
        {
            return NativeMethods.Api_GetGpuMemorySize(index);
        }

        public int GetGpuCudaDeviceId(uint index)
        {
            return NativeMethods.Api_GetGpuCudaDeviceId(index);
        }

        public int GetGpuCudaComputeCapabilityMajor(uint index)
        {
            return NativeMethods.Api_GetGpuCudaComputeCapabilityMajor(index);
        }

        public int GetGpuCudaComputeCapabilityMinor(uint index)
        {
            return NativeMethods.Api_GetGpuCudaComputeCapabilityMinor(index);
        }
        #endregion
    }
}
