/*
 * Describes GPU adapters through layered read-only interfaces. IGpuInfoBase gives a device id, and
 * IDxGpuInfo adds LUID, vendor and subsystem ids and memory sizes. IGpuInfo merges these with
 * IWmiGpuInfo and a GpuVendor. The two vendor interfaces at the end extend IGpuInfo with extra
 * details.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Daldarix.Common.Base.Diagnostics
{
    public enum GpuVendor
    {
        Nvidia,
        Lanletra,
        /// <summary>
        /// Other covers any vendor not listed by name. Members take values 0 to 2 in order.
        /// </summary>
        Other
    }

    [Obfuscation(Exclude = true)]
    public interface IGpuInfoBase
    {
        int DeviceId { get; }
    }

    [Obfuscation(Exclude = true)]
    public interface IDxGpuInfo : IGpuInfoBase
    {
        long Luid { get; }

        int VendorId { get; }

        int SubsystemId { get; }

        long DedicatedVideoMemory { get; }

        long DedicatedSystemMemory { get; }

        long SharedSystemMemory { get; }
    }

    [Obfuscation(Exclude = true)]
    public interface IDirectXInfo
    {
        IEnumerable<IDxGpuInfo> GpuInfoList { get; }

        bool HasGpuAcceleration { get; }
    }

    [Obfuscation(Exclude = true)]
    public interface IGpuInfo : IWmiGpuInfo, IGpuInfoBase, IDxGpuInfo
    {
        // Luids of alternative adapters which can be used interchangeably. This is possible because we identify unique adapters in a machine by their LUID and not their name.
        IList<long> AlternativeLuids { get; }

        GpuVendor Vendor { get; }
    }

    /// <summary>
    /// Restates IGpuInfo's base interfaces, which IGpuInfo already inherits.
    /// </summary>
    public interface ICudaGpuInfo : IVulkanGpuInfo, IGpuInfo, IWmiGpuInfo, IGpuInfoBase, IDxGpuInfo
    {
        int CudaDriverVersion { get; }

        /// <summary>
        /// Held as a System.Version, so capabilities compare by major and then minor number.
        /// </summary>
        Version CudaComputeCapability { get; }
    }

    public interface ILanletraGpuInfo : IVulkanGpuInfo, IGpuInfo, IWmiGpuInfo, IGpuInfoBase, IDxGpuInfo
    {
        bool SupportsHybrid { get; }
    }
}
