using System;
using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.Base.Diagnostics;

namespace Daldarix.Rendering.ApplicationLayer
{
    /// <summary>
    /// What the machine's CUDA devices allow, read from the system information against the
    /// hardware requirements. Device numbers index the CUDA devices in the order the system
    /// information lists them.
    /// </summary>
    public class HardwareCapabilities
    {
        private readonly ISystemInfo systemInfo;
        private readonly IList<ICudaGpuInfo> cudaDevices;

        public HardwareCapabilities(ISystemInfo systemInfo)
        {
            this.systemInfo = systemInfo;
            cudaDevices = (systemInfo.GpuInfoList ?? Enumerable.Empty<IGpuInfo>()).OfType<ICudaGpuInfo>().ToList();
        }

        /// <summary>
        /// Compute capabilities at or below this one are deprecated.
        /// </summary>
        public static Version DeprecatedComputeCapability
        {
            get { return HardwareRequirements.DeprecatedComputeCapability; }
        }

        /// <summary>
        /// The release from which deprecated devices are no longer supported.
        /// </summary>
        public static string DeprecatingRelease
        {
            get { return HardwareRequirements.DeprecatingRelease; }
        }

        /// <summary>
        /// True when the CUDA driver reported any device at all.
        /// </summary>
        public bool CudaExists
        {
            get { return cudaDevices.Count > 0; }
        }

        /// <summary>
        /// True when a CUDA device meets the required compute capability.
        /// </summary>
        public bool HasCudaDevices
        {
            get { return cudaDevices.Any(device => device.CudaComputeCapability >= HardwareRequirements.RequiredComputeCapability); }
        }

        public bool CudaDriverIsValid
        {
            get { return systemInfo.CudaDriverIsValid; }
        }

        public bool HasEnoughGpuRam
        {
            get { return systemInfo.MaxGpuMemory >= HardwareRequirements.RequiredMinimumGraphicsMemory; }
        }

        /// <summary>
        /// GPU rendering needs a capable CUDA device, a valid driver and enough graphics memory.
        /// </summary>
        public bool AllowGpuRenderingMode
        {
            get { return HasCudaDevices && CudaDriverIsValid && HasEnoughGpuRam; }
        }

        /// <summary>
        /// The numbers of the CUDA devices whose compute capability is deprecated.
        /// </summary>
        public IList<int> DeprecatedDevices
        {
            get
            {
                return Enumerable.Range(0, cudaDevices.Count)
                    .Where(i => cudaDevices[i].CudaComputeCapability != null && cudaDevices[i].CudaComputeCapability <= DeprecatedComputeCapability)
                    .ToList();
            }
        }

        public string DeviceName(int deviceNumber)
        {
            return cudaDevices[deviceNumber].Description;
        }

        public Version DeviceComputeCapability(int deviceNumber)
        {
            return cudaDevices[deviceNumber].CudaComputeCapability;
        }
    }
}
