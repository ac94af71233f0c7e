using Newtonsoft.Json;

namespace Daldarix.Common.Base.Diagnostics;

/// <summary>
/// CUDA query result from Intrinsics.exe; DriverVersion is major * 1000 + minor * 10, so 12020
/// is 12.2.
/// </summary>
public class CudaDeviceInfoWrapper
{
	[JsonProperty("IsValid")]
	public bool IsValid { get; set; }

	[JsonProperty("DriverVersion")]
	public int DriverVersion { get; set; }
}
