/*
 * Pairs general GPU details with two-part OpenCL device and driver versions read from an
 * OpenCLDevice, or copies both versions from another instance.
 */
using System;
using Daldarix.Common.Intrinsics;

namespace Daldarix.Common.Base.Diagnostics {
    public interface IOpenClGpuInfo : IGpuInfo {
        Version OpenClVersion {
            get;
        }

        Version OpenClDriverVersion {
            get;
        }

    }

    public class OpenClGpuInfo : GpuInfo, IOpenClGpuInfo {
        public Version OpenClVersion {
            get;
        }

        public Version OpenClDriverVersion {
            get;
        }

        public OpenClGpuInfo(IGpuInfo gpu, OpenCLDevice clGpu) : base(gpu) {
            // The two-argument Version constructor leaves Build and Revision undefined (-1) and
            // throws if either part is negative.
            OpenClVersion = new Version(clGpu.GetDeviceVersionMajor(), clGpu.GetDeviceVersionMinor());
            OpenClDriverVersion = new Version(clGpu.GetDriverVersionMajor(), clGpu.GetDriverVersionMinor());
        }

        /// <summary>
        /// Unlike the first constructor, this one also passes the device to the base class.
        /// </summary>
        public OpenClGpuInfo(IWmiGpuInfo gpu, OpenCLDevice clGpu) : base(gpu, clGpu) {
            OpenClVersion = new Version(clGpu.GetDeviceVersionMajor(), clGpu.GetDeviceVersionMinor());
            OpenClDriverVersion = new Version(clGpu.GetDriverVersionMajor(), clGpu.GetDriverVersionMinor());
        }

        public OpenClGpuInfo(IOpenClGpuInfo other) : base(other) {
            // Version is immutable, so sharing the other instance's objects acts as a copy.
            OpenClVersion = other.OpenClVersion;
            OpenClDriverVersion = other.OpenClDriverVersion;
        }
    }
}
