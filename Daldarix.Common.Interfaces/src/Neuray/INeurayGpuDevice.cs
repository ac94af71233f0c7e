/*
 * Cloneable, settable record of one GPU. Its fields mirror the per-index queries on INeurayApi,
 * from the uint Id to the CUDA compute capability major and minor parts.
 */
using System;
using System.Reflection;

namespace Daldarix.Common.Interfaces.Neuray
{
    [Obfuscation(Exclude = true)]
    public interface INeurayGpuDevice : ICloneable
    {
        uint Id { get; set; }
        int ProcessourCount { get; set; }
        long MemorySize { get; set; }
        int CudaDeviceId { get; set; }
        int CudaComputeCapabilityMajor { get; set; }
        int CudaComputeCapabilityMinor { get; set; }
        string Name { get; set; }
        bool IsEnabled { get; set; }
    }
}
