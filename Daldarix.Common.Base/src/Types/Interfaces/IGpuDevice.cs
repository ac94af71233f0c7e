using System;
using System.Reflection;

namespace Daldarix.Common.Base.Types.Interfaces
{
    /// <summary>
    /// Simple interface for a GPU device.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IGpuDevice : ICloneable
    {
        /// <summary>
        /// Device id.
        /// </summary>
        uint Id { get; set; }

        /// <summary>
        /// Number of processors.
        /// </summary>
        int ProcessourCount { get; set; }

        /// <summary>
        /// GPU Memory.
        /// </summary>
        long MemorySize { get; set; }

        /// <summary>
        /// Device id used for CUDA calls.
        /// </summary>
        int CudaDeviceId { get; set; }

        /// <summary>
        /// CUDA Compatilibty.
        /// </summary>
        int CudaComputeCapabilityMajor { get; set; }

        /// <summary>
        /// CUDA Compatilibty.
        /// </summary>
        int CudaComputeCapabilityMinor { get; set; }

        /// <summary>
        /// Name of the device.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Indicates if this device is enabled.
        /// </summary>
        bool IsEnabled { get; set; }
    }
}
