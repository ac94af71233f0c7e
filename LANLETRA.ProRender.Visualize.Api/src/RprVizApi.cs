/*
 * Adapts the ProRender engine to a neuray-style API by holding named render contexts and handing
 * one to each renderer, transaction, render target and buffer it creates. The main context is
 * built once both the engine configuration (loaded by InitializeNeuray) and the visualize
 * configuration (passed to Configure) are set, so those two calls may come in either order. Other
 * contexts are made on first request by id and kept until Dispose, which disposes each one. Device
 * queries go to RprDevices, while many CPU and GPU settings return zero or false or do nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LANLETRA.ProRender.Engine.Core;
using LANLETRA.ProRender.Framework.Config;
using LANLETRA.ProRender.Framework.Logging;
using LANLETRA.ProRender.Framework.Utilities;
using Daldarix.Common.Interfaces.Neuray;
using Daldarix.Common.Interfaces.Raytrace.Data;
using RenderTargetOptions = Daldarix.Common.Interfaces.Raytrace.RenderTargetOptions;

namespace LANLETRA.ProRender.Visualize.Api
{
    public class RprVizApi : IRprVizApi, INeurayApi, IDisposable
    {
        private string MainContextId = "main";
        /// <summary>
        /// Contexts by id. Entries are only ever added, never removed, and every context shares the
        /// one Images instance.
        /// </summary>
        private Dictionary<string, RprVizContext> _contexts = new Dictionary<string, RprVizContext>();
        public RprVizApi()
        {
            Logger = new NeurayLogger();
            Images = new RprVizImages();
            MdlImporter = new RprVizMdlImporter();
        }

        ~RprVizApi()
        {
        }

        /// <summary>
        /// Disposes every held context, but the dictionary keeps its entries.
        /// </summary>
        public void Dispose()
        {
            foreach (var c in _contexts.Values)
            {
                c.Dispose();
            }
        }

        public void Dispose(bool disposing)
        {
        }

        public NeurayLogger Logger { get; }
        public string Name => "radeon_pro_render";
        public IMdlImporter MdlImporter { get; }
        private Configuration VisualizeConfig { get; set; }
        private IConfig Config { get; set; }
        private RprVizImages Images { get; set; }

        public static bool HasWhiteListedRenderDevice 
            => RprDevices.HasWhiteListedRenderDevice;

        public static IEnumerable<RprRenderDevice> GetRenderDevices(bool allowNonWhiteListed) 
            => RprDevices.GetRenderDevices(allowNonWhiteListed);

        /// <summary>
        /// Every device, certified or not, in the order the device indices use.
        /// </summary>
        public static List<RprRenderDevice> RenderDevices
            => RprDevices.GetRenderDevices(true);

        /// <summary>
        /// Counts uncertified devices too, because RenderDevices asks RprDevices with true.
        /// </summary>
        public static bool HasAnyCompatibleRenderDevice
            => RenderDevices.Count > 0;

        public static bool HasHybridSupportRenderDevice
            => RenderDevices.Any(d => d.SupportsHybrid);

        /// <summary>
        /// The largest video memory of the devices, in megabytes; 0 without a device.
        /// </summary>
        public static long MaxVideoMemory
            => RenderDevices.Select(d => d.VideoMemory).DefaultIfEmpty(0L).Max();

        /// <summary>
        /// Stores the visualize configuration and tries to build the main context. That attempt
        /// does nothing until InitializeNeuray has loaded Config.
        /// </summary>
        public void Configure(Configuration configuration)
        {
            VisualizeConfig = configuration;
            CreateMainContext();
        }

        public void AddShaderPath(string shaderSearchPath)
        {
        }

        public void AddResourcePath(string resourceSearchPath)
        {
        }

        public void LoadShaders()
        {
        }

        public void InitializeNeuray()
        {
            // The engine configuration is read from ProRender/config.json under the executing
            // directory. Logging starts with it before the main context is attempted.
            var path = Path.Combine(IoUtilities.GetExecutingDirectory(), "ProRender", "config.json");
            Config = JsonConfig.CreateFromFile(path);
            Log.Start(Config, 1061889);
            CreateMainContext();
        }

        public void Start(bool blocking)
        {
        }

        /// <summary>
        /// scene and batchedScheduling are not used. A null contextId selects the main context, and
        /// an unknown id creates and keeps a new context.
        /// </summary>
        public INeurayRenderer CreateRenderer(string scene, string rendererType, bool batchedScheduling, string contextId = null) 
            => new RprVizRenderer(GetContext(contextId), rendererType);

        public ITransactionApi CreateTransaction(string contextId = null) 
            => new RprVizTransactionApi(GetContext(contextId));

        /// <summary>
        /// The option's type is cast straight to RenderTargetType, so the two enums are matched by
        /// numeric value.
        /// </summary>
        public IRenderTarget CreateRenderTarget(RenderTargetOptions options, string contextId = null) 
            => new RprVizRenderTarget((RenderTargetType)options.Type, GetContext(contextId));

        public IRenderTargetBuffer CreateRenderTargetBuffer(string contextId = null) 
            => new RprVizRenderTargetBuffer(GetContext(contextId));

        public void CancelAllRenders(bool quickStop)
        {
        }

        public bool CanChangeRenderDevice()
        {
            return false;
        }

        public void ChangeRenderDevice(bool enableGpu, bool enableCpu)
        {
            throw new NotSupportedException();
        }

        public int GetPhysicalMemory()
        {
            return 0;
        }

        public int GetCpuProcessourCount()
        {
            return 0;
        }

        public int GetNumberOfGpus()
        {
            // Counts all devices, certified or not.
            return RprDevices.GetRenderDevices(true).Count;
        }

        public void SetCpuLoad(float limit)
        {
        }

        public float GetCpuLoad()
        {
            return 0;
        }

        public void EnableCpu(string renderer, bool enable)
        {
        }

        public bool IsCpuEnabled(string renderer)
        {
            return false;
        }

        /// <summary>
        /// Returns the same value as GetNumberOfGpus, the device count; with two devices the result
        /// is 2.
        /// </summary>
        public uint GetHighestGpuId()
        {
            return (uint)GetNumberOfGpus();
        }

        public void EnableGpu(uint index, string renderer, bool enable)
        {
        }

        /// <summary>
        /// Looks up the device by index and asks the main context's renderer whether that device's
        /// flag is enabled. The renderer argument is not used.
        /// </summary>
        public bool IsGpuEnabled(uint index, string renderer)
        {
            var gpu = RprDevices.GetRenderDevice((int)index);
            return GetContext().Renderer.Context.IsDeviceEnabled(gpu.Flag);
        }

        public void GetGpuName(uint index, out string name)
        {
            var gpu = RprDevices.GetRenderDevice((int)index);
            // A device that is not whitelisted gets a suffix, so a device named X reports "X
            // (uncertified)".
            name = gpu.Name + (gpu.IsWhiteListed ? "" : " (uncertified)");
        }

        public int GetGpuProcessourCount(uint index)
        {
            return 0;
        }

        public long GetGpuMemorySize(uint index)
        {
            return 0;
        }

        public int GetGpuCudaDeviceId(uint index)
        {
            // Returns the device's Flag value cast to int.
            return (int)RprDevices.GetRenderDevice((int)index).Flag;
        }

        public int GetGpuCudaComputeCapabilityMajor(uint index)
        {
            return 0;
        }

        public int GetGpuCudaComputeCapabilityMinor(uint index)
        {
            return 0;
        }

        /// <summary>
        /// The main context is created once both configurations are present and it does not yet
        /// exist.
        /// </summary>
        private void CreateMainContext()
        {
            // Whichever of Configure and InitializeNeuray runs second passes this check and
            // creates the context. The key check also keeps a repeated call from reaching Add with
            // a duplicate key, which would throw.
            if (VisualizeConfig == null || Config == null || _contexts.ContainsKey(MainContextId))
            {
                return;
            }
            _contexts.Add(MainContextId, new RprVizContext(MainContextId, Config, VisualizeConfig, Images));
        }

        private RprVizContext GetContext(string id = null)
        {
            // A null id means the main context.
            if (id == null) { id = MainContextId; }
            RprVizContext context;
            if (!_contexts.TryGetValue(id, out context))
            {
                // Unlike CreateMainContext, this path does not check either configuration. A call
                // made before both are set creates a context holding null ones. If that context is
                // the main one, CreateMainContext later finds the key and leaves it in place.
                context = new RprVizContext(id, Config, VisualizeConfig, Images);
                _contexts.Add(id, context);
            }
            return context;
        }
    }
}
