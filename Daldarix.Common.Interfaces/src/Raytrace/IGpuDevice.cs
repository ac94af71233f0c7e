/*
 * Describes a GPU's identity, resources, CUDA capability and enabled state, and requires
 * implementers to support cloning.
 */
using System;
using System.Reflection;

namespace Daldarix.Common.Interfaces.Raytrace
{
    [Obfuscation(Exclude = true)]
    public interface IGpuDevice : ICloneable
    {
        uint Id { get; set; }
        int ProcessourCount { get; set; }
        long MemorySize { get; set; }
        int CudaDeviceId { get; set; }
        /// <summary>
        /// Read together with the minor value below; for example, 7 and 5 give compute capability
        /// 7.5.
        /// </summary>
        int CudaComputeCapabilityMajor { get; set; }
        int CudaComputeCapabilityMinor { get; set; }
        string Name { get; set; }
        bool IsEnabled { get; set; }
    }
}
