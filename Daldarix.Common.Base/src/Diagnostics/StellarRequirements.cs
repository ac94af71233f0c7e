/*
 * Builds the Stellar renderer's requirement list for each GPU by overriding the base class's GPU
 * step. Each GPU from SystemInfo gets memory, optional driver, CUDA driver, two
 * compute-capability, Vulkan version and Vulkan extension rows, and the finished map replaces
 * GpuRequirements. GPUs without CUDA or Vulkan info still get every row, filled with zero,
 * empty-version or false values and N/A or unsupported text.
 */
using System.Collections.Generic;

using Daldarix.Common.Base.ExtensionMethods;
using Daldarix.LocalizationResources;
using Daldarix.LocalizationResources.CommonResources;
using Daldarix.LocalizationResources.EnumResources;
using Daldarix.LocalizationResources.RenderingResources;

namespace Daldarix.Common.Base.Diagnostics
{
	public class StellarRequirements : AllRequirements
	{
		public StellarRequirements(ISystemInfo systemInfo) 
			: base(systemInfo)
		{
		}

		protected override void DefineGpuRequirements()
		{			
			var stellarGpuDictionary = new Dictionary<IGpuInfo, IList<RequirementEntry>>();
			foreach (var gpu in SystemInfo.GpuInfoList)
			{
				var result = new List<RequirementEntry>();

				// cudaGpu is null for a GPU without CUDA info; its three rows then hold "0",
				// Version 0.0 and N/A text.
				var cudaGpu = gpu as ICudaGpuInfo;
				var vulkanGpu = gpu as IVulkanGpuInfo;
				
                // Uses the same 4000 MB threshold as the ProRender list; only the labels are in
                // gigabytes.
                result.Add(new RequirementEntry
                {
					Type = RequirementType.GpuMemory,
					Name = RenderingOptionsResource.SIWC_Graphics_Memory_Entry,

					RequiredValue = 4000,
					RequiredValueStr = (4).ToString() + " GB",

					CurrentValue = ((double)gpu.DedicatedVideoMemory).BytesToMegabytes(),
					CurrentValueStr = ((double)gpu.DedicatedVideoMemory).BytesToGigabytes().ToString("N0") + " GB",
				});

				// Only Nvidia and LANLETRA get a driver entry, and it is informational; other vendors
				// get none.
				if (gpu.Vendor == GpuVendor.Nvidia)
				{
					result.Add(new RequirementEntry
					{
						Type = RequirementType.GpuDriverNvidia,
						Name = RenderingOptionsResource.SIWC_Graphics_Driver_Version_Entry,

						RequiredValue = HardwareRequirements.RecommendedNvidiaGraphicsDriverVersion,
						RequiredValueStr = HardwareRequirements.RecommendedNvidiaGraphicsDriverVersion.ToString(),

						CurrentValue = gpu.DriverVersion,
						CurrentValueStr = gpu.DriverVersion.ToString(),

						ForInfoOnly = true
					});
				}
				else if (gpu.Vendor == GpuVendor.Lanletra)
				{
					result.Add(new RequirementEntry
					{
						Type = RequirementType.GpuDriverLanletra,
						Name = RenderingOptionsResource.SIWC_Graphics_Driver_Version_Entry,

						RequiredValue = HardwareRequirements.RecommendedLanletraGraphicsDriverVersion,
						RequiredValueStr = HardwareRequirements.RecommendedLanletraGraphicsDriverVersion.ToString(),

						CurrentValue = gpu.DriverVersion,
						CurrentValueStr = gpu.DriverVersion.ToString(),

						ForInfoOnly = true
					});
				}

                // CUDA driver versions are integers of the form major*1000 + minor*10, so 12020 is
                // 12.2. CurrentValue keeps the integer as a string, which Convert.ToInt32 still
                // parses, e.g. "12020", or "0" without CUDA.
                result.Add(new RequirementEntry
                {
					Type = RequirementType.GpuCudaVersion,
					Name = RenderingOptionsResource.SIWC_CUDA_Driver_Version_Entry,

					RequiredValue = 12020,
                    RequiredValueStr = "12.2",

					CurrentValue = cudaGpu?.CudaDriverVersion.ToString() ?? "0",
					CurrentValueStr = cudaGpu != null ? FormatCudaVersion(cudaGpu.CudaDriverVersion) : EnumResource.CapabilityLevel_NA,
				});

                // The capability is checked twice under one label: here against
                // RequiredComputeCapability, and below against the StellarFast minimum. Each row
                // has its own type, so the two can be judged separately.
                result.Add(new RequirementEntry
                {
					Type = RequirementType.GpuComputeCapability,
					Name = RenderingOptionsResource.SIWC_CUDA_Compute_Capability,

					RequiredValue = HardwareRequirements.RequiredComputeCapability,
					RequiredValueStr = HardwareRequirements.RequiredComputeCapability.ToString(2),

					CurrentValue = cudaGpu != null ? cudaGpu.CudaComputeCapability : new System.Version(),
					CurrentValueStr = cudaGpu?.CudaComputeCapability.ToString(2) ?? EnumResource.CapabilityLevel_NA,
				});

				result.Add(new RequirementEntry
				{
					Type = RequirementType.GpuComputeCapabilityStellarFast,
					Name = RenderingOptionsResource.SIWC_CUDA_Compute_Capability,

					RequiredValue = HardwareRequirements.RequiredComputeCapabilityStellarFast,
					RequiredValueStr = HardwareRequirements.RequiredComputeCapabilityStellarFast.ToString(2),

					CurrentValue = cudaGpu != null ? cudaGpu.CudaComputeCapability : new System.Version(),
					CurrentValueStr = cudaGpu?.CudaComputeCapability.ToString(2) ?? EnumResource.CapabilityLevel_NA,
				});

				// Without Vulkan info the current value is Version 0.0, which CompareTo ranks
				// below any required version with a nonzero part. ToString(2) shows major.minor
				// only.
				result.Add(new RequirementEntry
				{
					Type = RequirementType.GpuVulkanVersion,
					Name = RenderingOptionsResource.SIWC_Graphics_Vulkan_Version,

					RequiredValue = HardwareRequirements.RequiredVulkanVersion,
					RequiredValueStr = HardwareRequirements.RequiredVulkanVersion.ToString(2),

					CurrentValue = vulkanGpu != null ? vulkanGpu.VulkanVersion : new System.Version(),
					CurrentValueStr = vulkanGpu?.VulkanVersion.ToString(2) ?? EnumResource.CapabilityLevel_NA,
				});
				// Uses SupportsStellarFastRequirements, not the hybrid flag the ProRender list
				// checks; without Vulkan info it is false.
				result.Add(new RequirementEntry
				{
					Type = RequirementType.GpuVulkanExtensionsStellar,
					Name = RenderingOptionsResource.SIWC_Graphics_Vulkan_Extensions,

					RequiredValue = true, 
					RequiredValueStr = CommonResource.C_Supported,

					CurrentValue = vulkanGpu?.SupportsStellarFastRequirements ?? false,
					CurrentValueStr = vulkanGpu != null && vulkanGpu.SupportsStellarFastRequirements  ? CommonResource.C_Supported : CommonResource.C_Unsupported,

				});

				// Add throws if GpuInfoList yields a GPU equal to one already keyed.
				stellarGpuDictionary.Add(gpu, result);
			}
			// Assigned only after every GPU is processed; no GPUs leave an empty map.
			GpuRequirements = stellarGpuDictionary;	
		}
	}
}
