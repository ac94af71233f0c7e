using Newtonsoft.Json;

namespace Daldarix.Common.Base.Diagnostics;

/// <summary>
/// One CUDA device from the Intrinsics JSON; Luid pairs it with the DirectX and Vulkan entries.
/// </summary>
public class CudaDeviceWrapper
{
	[JsonProperty("DeviceName")]
	public string DeviceName { get; set; }

	[JsonProperty("ComputeCapabilityMajorVersion")]
	public int ComputeCapabilityMajorVersion { get; set; }

	[JsonProperty("ComputeCapabilityMinorVersion")]
	public int ComputeCapabilityMinorVersion { get; set; }

	[JsonProperty("Luid")]
	public long Luid { get; set; }
}
