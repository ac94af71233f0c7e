/*
 * Read-only contract describing the host machine: operating system and version, memory, free disk
 * space, processor, AVX2 support, installed GPUs and derived GPU capability flags, plus a method
 * that builds the report text. RequirementType names the kinds of hardware or software requirement
 * that can be checked against these values.
 */
using System;
using Daldarix.Common.Base.Types;
using System.Reflection;
using System.Collections.Generic;

namespace Daldarix.Common.Base.Diagnostics
{
    /// <summary>
    /// Each member has an explicit number, so a stored or transmitted integer keeps its meaning
    /// even if members are reordered or new ones are inserted.
    /// </summary>
    public enum RequirementType
    {
        GpuMemory = 0,
        GpuDriverNvidia = 1,
        GpuDriverLanletra = 2,
        GpuCudaVersion = 3,
        GpuComputeCapability = 4,
        GpuComputeCapabilityStellarFast = 5,
        GpuVulkanVersion = 6,
        OS = 7,
        CPU = 8,
        SystemMemory = 9,
        DiskSpace = 10,
        SupportsAvx2 = 11,
        GpuVulkanVersionProRender = 12,
        GpuVulkanExtensionsProRender = 13,
        GpuVulkanExtensionsStellar = 14
    }

    [Obfuscation(Exclude = true)]
    public interface ISystemInfo
    {
        string OperatingSystem { get; }
        Int32 OperatingSystemVersionMajor { get; }
        Int32 OperatingSystemVersionMinor { get; }
        int OperatingSystemLatestServicePack { get; }
        /// <summary>
        /// Int64, like DiskSpaceAvailable and MaxGpuMemory, so quantities beyond the Int32 range
        /// still fit.
        /// </summary>
        Int64 SystemMemory { get; }
        Int64 DiskSpaceAvailable { get; }
        string ProcessorName { get; }
        float ProcessorClockSpeed { get; }
        Int32 NumberOfProcessors { get; }
        Int32 NumberOfLogicalProcessors { get; }
        bool SupportsAvx2 { get; }
        IEnumerable<IGpuInfo> GpuInfoList { get; }
        Int64 MaxGpuMemory { get; }
        bool HasMinVulkanSupport { get; }
        bool HasNvidiaGpus { get; }
        bool HasLanletraGpus { get; }
        bool HasCudaGpus { get; }
        bool CudaDriverIsValid { get; }
        bool ComputeCapabilityIsValid { get; }
        bool ComputeCapabilityStellarFastIsValid { get; }
        bool HasHeterogeneousCudaGpus { get; }
        bool HasGpuAcceleration { get; }
        bool IsInVM { get; }
        string BuildSystemInfoForReport();
        IntrinsicsDataWrapper Intrinsics { get; }
    }
}
