using Daldarix.Common.Base.Diagnostics;
using Daldarix.Raytrace.Neuray.Adapter;
using Xunit;

namespace Daldarix.Tests.Neuray
{
	public class CudaInfoTests
	{
		[Fact]
		public void WithoutTheNativeLibraryCudaIsInvalidWithNoDevicesAndTheRequirementDoesNotApply()
		{
			// The neuray library cannot be loaded here: the first query catches the
			// DllNotFoundException and latches the failure for every other property.
			var cudaInfo = new CudaInfo();

			Assert.False(cudaInfo.IsValid);
			Assert.Equal(0, cudaInfo.DeviceCount);
			// The system information window rates the device count through this requirement.
			Assert.Equal(CapabilityLevel.Na, SystemRequirements.CudaDeviceCountRequirement(cudaInfo));
		}
	}
}
