/*
 * Holds a Vulkan status block read from JSON: validity, API version, the last result code and the
 * per-device entries. JsonProperty binds each one to the key of the same name.
 */
using Newtonsoft.Json;

namespace Daldarix.Common.Base.Diagnostics;

public class VulkanDeviceInfoWrapper
{
	[JsonProperty("IsValid")]
	public bool IsValid { get; set; }

	[JsonProperty("ApiMajorVersion")]
	public int ApiMajorVersion { get; set; }

	[JsonProperty("ApiMinorVersion")]
	public int ApiMinorVersion { get; set; }

	[JsonProperty("LastResultCode")]
	public int LastResultCode { get; set; }

	[JsonProperty("DeviceInfo")]
	public VulkanDeviceWrapper[] DeviceInfo { get; set; }
}
