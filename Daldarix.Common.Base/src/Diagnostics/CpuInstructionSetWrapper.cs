using Newtonsoft.Json;

namespace Daldarix.Common.Base.Diagnostics;

/// <summary>
/// CPU instruction-set flags from Intrinsics.exe.
/// </summary>
public class CpuInstructionSetWrapper
{
	[JsonProperty("AVX2")]
	public bool AVX2 { get; set; }
}
