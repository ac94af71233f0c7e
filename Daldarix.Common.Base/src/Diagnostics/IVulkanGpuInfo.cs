using System;

namespace Daldarix.Common.Base.Diagnostics
{
    /// <summary>
    /// Interface for Vulkan GPU information data.
    /// </summary>
    public interface IVulkanGpuInfo : IGpuInfo, IWmiGpuInfo, IGpuInfoBase, IDxGpuInfo
    {
        /// <summary>
        /// Vulkan API version reported for this GPU.
        /// </summary>
        Version VulkanVersion { get; }
        /// <summary>
        /// Whether this GPU meets the Vulkan requirements of each named render path.
        /// </summary>
        bool SupportsHybridProRequirements { get; }
        bool SupportsStellarFastRequirements { get; }
    }
}
