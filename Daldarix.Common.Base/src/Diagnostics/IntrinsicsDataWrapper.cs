/*
 * Carries CPU instruction-set data plus CUDA and Vulkan info, with their device arrays, as
 * settable properties with no logic.
 */
namespace Daldarix.Common.Base.Diagnostics
{
    public class IntrinsicsDataWrapper
    {
        public CpuInstructionSetWrapper CpuInfo { get; set; }
        public CudaDeviceInfoWrapper CudaInfo { get; set; }
        public CudaDeviceWrapper[] CudaDevices { get; set; }
        public VulkanDeviceInfoWrapper VulkanInfo { get; set; }
        public VulkanDeviceWrapper[] VulkanDevices { get; set; }
    }
}
