/*
 * Describes one Vulkan device as read from JSON, with each property bound to the key of the same
 * name.
 */
using Newtonsoft.Json;

namespace Daldarix.Common.Base.Diagnostics;

public class VulkanDeviceWrapper
{
	[JsonProperty("DeviceName")]
	public string DeviceName { get; set; }

	[JsonProperty("VendorDeviceId")]
	public uint VendorDeviceId { get; set; }

	/// <summary>
	/// SystemInfo pairs a device with a GPU by this LUID first, and falls back to matching on
	/// DeviceName.
	/// </summary>
	[JsonProperty("Luid")]
	public long Luid { get; set; }

	[JsonProperty("SupportsHardwareRayTracing")]
	public bool SupportsHardwareRayTracing { get; set; }

	[JsonProperty("SupportsHybridProRequirements")]
	public bool SupportsHybridProRequirements { get; set; }

	[JsonProperty("SupportsStellarFastRequirements")]
	public bool SupportsStellarFastRequirements { get; set; }

	[JsonProperty("DeviceVersionMajor")]
	public int DeviceVersionMajor { get; set; }

	[JsonProperty("DeviceVersionMinor")]
	public int DeviceVersionMinor { get; set; }
}
