using System.Collections.Generic;
using System.Globalization;

namespace Daldarix.Common.Base.Diagnostics
{
	/// <summary>
	/// The requirements of one render mode, one entry list per GPU of the machine. Subclasses
	/// build the lists in DefineGpuRequirements, which runs once on construction.
	/// </summary>
	public abstract class AllRequirements
	{
		protected ISystemInfo SystemInfo { get; }

		public IDictionary<IGpuInfo, IList<RequirementEntry>> GpuRequirements { get; protected set; }

		protected AllRequirements(ISystemInfo systemInfo)
		{
			SystemInfo = systemInfo;
			GpuRequirements = new Dictionary<IGpuInfo, IList<RequirementEntry>>();
			DefineGpuRequirements();
		}

		protected abstract void DefineGpuRequirements();

		/// <summary>
		/// Turns CUDA's major * 1000 + minor * 10 encoding into text, e.g. 12020 into "12.2".
		/// </summary>
		protected static string FormatCudaVersion(int cudaVersion)
		{
			int major = cudaVersion / 1000;
			int minor = (cudaVersion - major * 1000) / 10;
			return major.ToString(CultureInfo.InvariantCulture) + "." + minor.ToString(CultureInfo.InvariantCulture);
		}
	}
}
