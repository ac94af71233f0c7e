/*
 * Builds ProRender's requirement list for each GPU by overriding the base class's GPU step. Each
 * GPU from SystemInfo gets a memory row, a driver row if it is Nvidia or Lanletra, a Vulkan
 * version row and a Vulkan extension row. The finished map is stored in GpuRequirements.
 */
using System.Collections.Generic;
using Daldarix.Common.Base.ExtensionMethods;
using Daldarix.LocalizationResources;
using Daldarix.LocalizationResources.CommonResources;
using Daldarix.LocalizationResources.EnumResources;
using Daldarix.LocalizationResources.RenderingResources;

namespace Daldarix.Common.Base.Diagnostics
{
	public class ProRenderRequirements : AllRequirements
	{
		public ProRenderRequirements(ISystemInfo systemInfo)
			: base(systemInfo)
		{
		}

		protected override void DefineGpuRequirements()
		{
			// Keyed by GPU; Add below throws if GpuInfoList yields a GPU equal to one already
			// added.
			var prorenderGpuDictionary = new Dictionary<IGpuInfo, IList<RequirementEntry>>();
			foreach (var gpu in SystemInfo.GpuInfoList)
			{
				var result = new List<RequirementEntry>();
				
				var cudaGpu = gpu as ICudaGpuInfo;
				// This is null when the GPU has no Vulkan info. The Vulkan rows then hold Version
				// 0.0, false and N/A or unsupported text, so every GPU still gets them.
				var vulkanGpu = gpu as IVulkanGpuInfo;

				// The check value is in megabytes (4000 against BytesToMegabytes), while both
				// labels are whole gigabytes rounded by N0, so a reading of 7.6 GB displays as "8
				// GB".
				result.Add(new RequirementEntry
				{
					Type = RequirementType.GpuMemory,
					Name = RenderingOptionsResource.SIWC_Graphics_Memory_Entry,

					RequiredValue = 4000,
                    RequiredValueStr = (4).ToString() + " GB",

					CurrentValue = ((double)gpu.DedicatedVideoMemory).BytesToMegabytes(),
					CurrentValueStr = ((double)gpu.DedicatedVideoMemory).BytesToGigabytes().ToString("N0") + " GB",
				});

				// Driver rows compare against a recommended version and are marked ForInfoOnly;
				// GPUs from other vendors get no driver row.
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

				result.Add(new RequirementEntry
				{
					Type = RequirementType.GpuVulkanVersionProRender,
					Name = RenderingOptionsResource.SIWC_Graphics_Vulkan_Version,

					RequiredValue = HardwareRequirements.RequiredVulkanVersionProRender,
					RequiredValueStr = HardwareRequirements.RequiredVulkanVersionProRender.ToString(2),

					CurrentValue = vulkanGpu != null ? vulkanGpu.VulkanVersion : new System.Version(),
					CurrentValueStr = vulkanGpu?.VulkanVersion.ToString(2) ?? EnumResource.CapabilityLevel_NA,
				});
				// The required value true is matched against SupportsHybridProRequirements, which
				// falls back to false when there is no Vulkan info.
				result.Add(new RequirementEntry
				{
					Type = RequirementType.GpuVulkanExtensionsProRender,
					Name = RenderingOptionsResource.SIWC_Graphics_Vulkan_Extensions,

					RequiredValue = true, 
					RequiredValueStr = CommonResource.C_Supported,

					CurrentValue = vulkanGpu?.SupportsHybridProRequirements  ?? false,
					CurrentValueStr = vulkanGpu != null && vulkanGpu.SupportsHybridProRequirements ? CommonResource.C_Supported : CommonResource.C_Unsupported,

				});

				prorenderGpuDictionary.Add(gpu, result);
			}
			// With no GPUs this is an empty map.
			GpuRequirements = prorenderGpuDictionary;
		}
	}
}
