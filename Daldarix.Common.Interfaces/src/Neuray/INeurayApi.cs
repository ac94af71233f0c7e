/*
 * Entry point to the rendering library. It covers setup (configuration, shader and resource paths,
 * shader loading, initialization, start), object creation (renderers, transactions, render targets
 * and buffers, each with an optional context id) and device control. CreateRenderer returns an
 * INeurayRenderer whose Render and BeginRender draw into an IRenderTarget from CreateRenderTarget.
 */
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.Raytrace.Data;
using System;
using System.Reflection;

namespace Daldarix.Common.Interfaces.Neuray
{
    [Obfuscation(Exclude = true)]
    public interface INeurayApi : IDisposable
    {
        string Name { get; }

        void Configure(Configuration configuration);

        void AddShaderPath(string shaderSearchPath);

        void AddResourcePath(string resourceSearchPath);

        IMdlImporter MdlImporter { get; }

        void LoadShaders();

        void InitializeNeuray();

        void Start(bool blocking);
        INeurayRenderer CreateRenderer(string scene, string rendererType, bool batchedScheduling, string contextId = null);

        ITransactionApi CreateTransaction(string contextId = null);

        NeurayLogger Logger { get; }

        IRenderTarget CreateRenderTarget(RenderTargetOptions options, string contextId = null);

        IRenderTargetBuffer CreateRenderTargetBuffer(string contextId = null);

        /// <summary>
        /// quickStop matches the flag that INeurayRenderer.Cancel takes.
        /// </summary>
        void CancelAllRenders(bool quickStop);

        void ChangeRenderDevice(bool enableGpu, bool enableCpu);
        int GetPhysicalMemory();
        int GetCpuProcessourCount();
        int GetNumberOfGpus();
        void SetCpuLoad(float limit);
        float GetCpuLoad();

        /// <summary>
        /// CPU enabling is tracked per renderer name, while ChangeRenderDevice takes one flag for
        /// GPUs and one for the CPU together.
        /// </summary>
        void EnableCpu(string renderer, bool enable);

        bool IsCpuEnabled(string renderer);

        /// <summary>
        /// Per-GPU members take a uint index, the same type GetHighestGpuId returns. GetGpuName
        /// hands its result back through an out parameter, and GetGpuMemorySize returns a long,
        /// unlike the int from GetPhysicalMemory.
        /// </summary>
        uint GetHighestGpuId();
        void EnableGpu(uint index, string renderer, bool enable);
        bool IsGpuEnabled(uint index, string renderer);
        void GetGpuName(uint index, out string name);
        int GetGpuProcessourCount(uint index);
        long GetGpuMemorySize(uint index);

        int GetGpuCudaDeviceId(uint index);
        int GetGpuCudaComputeCapabilityMajor(uint index);
        int GetGpuCudaComputeCapabilityMinor(uint index);
    }
}
