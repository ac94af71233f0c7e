using System;

namespace Daldarix.Common.Base.Diagnostics
{
	/// <summary>
	/// Rates the machine against the minimum system the application asks for. Sizes are in
	/// megabytes as ISystemInfo gives them; like HardwareRequirements, a "16 GB" minimum is 16000
	/// MB so a machine with exactly 16 GiB passes. A value of -1 means unknown and rates Na.
	/// </summary>
	public static class SystemRequirements
	{
		/// <summary>Windows 10 and 11 both report major version 10.</summary>
		public const int RequiredOperatingSystemVersionMajor = 10;

		/// <summary>
		/// 1.8 GHz in the unit SystemInfo reports, megahertz divided by 1024.
		/// </summary>
		public const float RequiredProcessorClockSpeed = 1800f / 1024f;

		public const long RequiredSystemMemory = 16000;

		public const long RequiredDiskSpace = 128000;

		public static CapabilityLevel OperatingSystemRequirement(int versionMajor, int versionMinor, int latestServicePack)
		{
			if (versionMajor < 0)
				return CapabilityLevel.Na;
			return versionMajor >= RequiredOperatingSystemVersionMajor ? CapabilityLevel.Pass : CapabilityLevel.Fail;
		}

		/// <summary>
		/// Only the clock speed is rated; name and processor count do not change the outcome.
		/// </summary>
		public static CapabilityLevel ProcessorRequirement(string processorName, float clockSpeed, int numberOfProcessors)
		{
			if (clockSpeed < 0f)
				return CapabilityLevel.Na;
			return clockSpeed >= RequiredProcessorClockSpeed ? CapabilityLevel.Pass : CapabilityLevel.Fail;
		}

		public static CapabilityLevel SystemMemoryRequirement(long systemMemory)
		{
			if (systemMemory < 0)
				return CapabilityLevel.Na;
			return systemMemory >= RequiredSystemMemory ? CapabilityLevel.Pass : CapabilityLevel.Fail;
		}

		public static CapabilityLevel DiskSpaceRequirement(long diskSpaceAvailable)
		{
			if (diskSpaceAvailable < 0)
				return CapabilityLevel.Na;
			return diskSpaceAvailable >= RequiredDiskSpace ? CapabilityLevel.Pass : CapabilityLevel.Fail;
		}

		public static CapabilityLevel GraphicsMemoryRequirement(long graphicsMemory)
		{
			if (graphicsMemory < 0)
				return CapabilityLevel.Na;
			return graphicsMemory >= HardwareRequirements.RequiredMinimumGraphicsMemory ? CapabilityLevel.Pass : CapabilityLevel.Fail;
		}

		/// <summary>
		/// The driver versions are recommendations, so an older driver only needs attention. Other
		/// vendors and unreadable versions rate Na.
		/// </summary>
		public static CapabilityLevel GraphicsDriverVersionRequirement(string driverVersion, string adapterCompatibility)
		{
			if (!Version.TryParse(driverVersion, out Version version))
				return CapabilityLevel.Na;

			Version recommended;
			switch (GpuInfo.VendorFrom(0, adapterCompatibility))
			{
				case GpuVendor.Nvidia:
					recommended = HardwareRequirements.RecommendedNvidiaGraphicsDriverVersion;
					break;
				case GpuVendor.Lanletra:
					recommended = HardwareRequirements.RecommendedLanletraGraphicsDriverVersion;
					break;
				default:
					return CapabilityLevel.Na;
			}
			return version >= recommended ? CapabilityLevel.Pass : CapabilityLevel.Attention;
		}

		public static CapabilityLevel CudaDeviceCountRequirement(ICudaInfo cudaInfo)
		{
			if (cudaInfo == null || !cudaInfo.IsValid)
				return CapabilityLevel.Na;
			return cudaInfo.DeviceCount > 0 ? CapabilityLevel.Pass : CapabilityLevel.Fail;
		}

		public static CapabilityLevel CudaDriverVersionRequirement(ICudaInfo cudaInfo)
		{
			if (cudaInfo == null || !cudaInfo.IsValid)
				return CapabilityLevel.Na;
			return cudaInfo.DriverVersion >= HardwareRequirements.RequiredCudaDriverVersion ? CapabilityLevel.Pass : CapabilityLevel.Fail;
		}
	}
}
