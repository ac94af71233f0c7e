/*
 * Builds a one-section list of operating system, processor, memory, disk, graphics and CUDA
 * entries from ISystemInfo and ICudaInfo, and shows it in a SystemInfoWindow, either modal or
 * modeless. Each entry pairs a display string with a check from SystemRequirements. Both show
 * methods rebuild the data context on every call, and that build also stores the processor and
 * graphics driver entries in fields. AutomaticallyDeterminePerformanceSettings reads the stored
 * processor entry, so a show call must run before it. The window's send-email event mails the
 * system info report.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Interfaces.System;
using Daldarix.LocalizationResources.CommonResources;
using Daldarix.LocalizationResources.RenderingResources;
using Daldarix.UI.Configuration;
using System.Linq;

namespace Daldarix.Rendering.ApplicationLayer.Controllers
{
	/// <summary> The system info window controller. </summary>
	public class SystemInfoWindowController
	{
		/// <summary> The window. </summary>
		private readonly SystemInfoWindow window;

		/// <summary> The product settings. </summary>
		private readonly IComposerProductSettings productSettings;

		/// <summary> Information describing the system. </summary>
		private readonly ISystemInfo systemInfo;

		/// <summary> Information describing the Cuda. </summary>
		private readonly ICudaInfo cudaInfo;

		private readonly IUserSettings userSettings;

		/// <summary>
		/// Null until DataContextFromSystemInfo runs; read by
		/// AutomaticallyDeterminePerformanceSettings.
		/// </summary>
		private SystemInfoEntry processorEntry;
		/// <summary>
		/// Set to the graphics driver version entry built in DataContextFromSystemInfo.
		/// </summary>
		private SystemInfoEntry graphicsCardMemoryEntry;

		/// <summary> Initializes a new instance of the SystemInfoWindowController class. </summary>
		/// <param name="window"> The window. </param>
		/// <param name="productSettings"> The product settings. </param>
		/// <param name="systemInfo"> Information describing the system. </param>
		/// <param name="cudaInfo"> Information describing the cuda. </param>
		public SystemInfoWindowController(SystemInfoWindow window, IComposerProductSettings productSettings, IUserSettings userSettings, ISystemInfo systemInfo, ICudaInfo cudaInfo)
		{
			this.window = window;
			this.productSettings = productSettings;
			this.systemInfo = systemInfo;
			this.cudaInfo = cudaInfo;
			this.userSettings = userSettings;

			// Subscribed once here, so each click sends one mail for the life of this controller.
			window.SendEmailClicked += window_SendEmailClicked;
		}

		/// <summary> Shows the dialog. </summary>
		/// <returns> . </returns>
		public bool? ShowDialog()
		{
			window.WindowStartupLocation = WindowStartupLocation.CenterScreen;

			// Rebuilt on each call, so reopening shows current values and refreshes the stored
			// entries.
			var dc = DataContextFromSystemInfo(systemInfo);

			window.DataContext = dc;
			// Set only on the modal path, keeping the dialog above other windows while it blocks.
			window.Topmost = true;
			return window.ShowDialog();
		}

		/// <summary> Shows this object. </summary>
		public void Show()
		{
			window.WindowStartupLocation = WindowStartupLocation.CenterScreen;

			var dc = DataContextFromSystemInfo(systemInfo);

			window.DataContext = dc;
			window.Show();
		}

		/// <summary> Builds the data context from the SystemInfo model. </summary>
		/// <param name="systemInfo"> Information describing the system. </param>
		/// <returns> A SystemInfoDataContext. </returns>
		private SystemInfoDataContext DataContextFromSystemInfo(ISystemInfo systemInfo)
		{
			var newEntries = new List<SystemInfoEntry>();

			string info;
			// A service pack of -1 means none is known, so only the OS name is shown; a null OS
			// name shows Unknown whatever the service pack.
			if (systemInfo.OperatingSystem != null && systemInfo.OperatingSystemLatestServicePack != -1)
			{
				info = systemInfo.OperatingSystem + " Service Pack " + systemInfo.OperatingSystemLatestServicePack;
			}
			else if (systemInfo.OperatingSystem != null && systemInfo.OperatingSystemLatestServicePack == -1)
			{
				info = systemInfo.OperatingSystem;
			}
			else
			{
				info = CommonResource.C_Unknown;
			}

			var entry = new SystemInfoEntry(CommonResource.C_Operating_System, info, null, SystemRequirements.OperatingSystemRequirement(systemInfo.OperatingSystemVersionMajor, systemInfo.OperatingSystemVersionMinor, systemInfo.OperatingSystemLatestServicePack));
			newEntries.Add(entry);

			// A major version of -1 means the OS is unknown, so the processor check gets an empty
			// name and the physical processor count.
			if (systemInfo.OperatingSystemVersionMajor == -1)
			{
				info = CommonResource.C_Unknown;
				entry = new SystemInfoEntry(CommonResource.C_Processor, info, null, SystemRequirements.ProcessorRequirement("", systemInfo.ProcessorClockSpeed, systemInfo.NumberOfProcessors));
			}
			else if (systemInfo.OperatingSystemVersionMajor > 5 || (systemInfo.OperatingSystemVersionMajor == 5 && systemInfo.OperatingSystemLatestServicePack > 2))
			{
				// Windows Vista and Greater
				info = systemInfo.NumberOfLogicalProcessors + " x " + systemInfo.ProcessorName;
				entry = new SystemInfoEntry(CommonResource.C_Processor, info, null, SystemRequirements.ProcessorRequirement(systemInfo.ProcessorName, systemInfo.ProcessorClockSpeed, systemInfo.NumberOfLogicalProcessors));
			}
			else
			{
				// WindowsXP or Less
				info = systemInfo.NumberOfProcessors + " x " + systemInfo.ProcessorName;
				entry = new SystemInfoEntry(CommonResource.C_Processor, info, null, SystemRequirements.ProcessorRequirement(systemInfo.ProcessorName, systemInfo.ProcessorClockSpeed, systemInfo.NumberOfProcessors));
			}

			// Save this for later evaluation that occurs in automatic performance configuration.
			this.processorEntry = entry;

			newEntries.Add(entry);

			if (systemInfo.SystemMemory == -1)
			{
				info = CommonResource.C_Unknown;
			}
			else
			{
				// Divides by 1000 for display; for example, 16000 shows as 16 GB. The requirement
				// check gets the raw value.
				info = (systemInfo.SystemMemory / 1000) + " GB";
			}

			entry = new SystemInfoEntry(CommonResource.C_System_Memory, info, null, SystemRequirements.SystemMemoryRequirement(systemInfo.SystemMemory));
			newEntries.Add(entry);

			if (systemInfo.DiskSpaceAvailable == -1)
			{
				info = CommonResource.C_Unknown;
			}
			else
			{
				info = (systemInfo.DiskSpaceAvailable / 1000) + " GB";
			}

			entry = new SystemInfoEntry(RenderingOptionsResource.SIWC_Free_Disk_Space_Entry, info, null, SystemRequirements.DiskSpaceRequirement(systemInfo.DiskSpaceAvailable));
			newEntries.Add(entry);

			if (systemInfo.MaxGpuMemory == -1)
			{
				info = CommonResource.C_Unknown;
			}
			else
			{
				// Unlike system memory and disk space, GPU memory is shown in MB without scaling.
				info = systemInfo.MaxGpuMemory + " MB";
			}

			entry = new SystemInfoEntry(RenderingOptionsResource.SIWC_Graphics_Memory_Entry, info, null, SystemRequirements.GraphicsMemoryRequirement(systemInfo.MaxGpuMemory));

			newEntries.Add(entry);

			// Only the first GPU is checked; an empty list or a missing driver version turns into
			// null through the ?. chain and shows Unknown.
			if (string.IsNullOrEmpty(systemInfo.GpuInfoList.FirstOrDefault()?.DriverVersion?.ToString()))
			{
				info = CommonResource.C_Unknown;
			}
			else
			{
				info = systemInfo.GpuInfoList.FirstOrDefault()?.DriverVersion?.ToString();
			}

			entry = new SystemInfoEntry(RenderingOptionsResource.SIWC_Graphics_Driver_Version_Entry, info, null, SystemRequirements.GraphicsDriverVersionRequirement(systemInfo.GpuInfoList.FirstOrDefault()?.DriverVersion?.ToString(), systemInfo.GpuInfoList.FirstOrDefault()?.AdapterCompatibility));

			this.graphicsCardMemoryEntry = entry;

			newEntries.Add(entry);

			// A null or invalid CUDA info shows Unknown here and None for the driver version
			// below.
			if (cudaInfo == null || !cudaInfo.IsValid)
			{
				info = CommonResource.C_Unknown;
			}
			else
			{
				info = cudaInfo.DeviceCount.ToString(CultureInfo.InvariantCulture);
			}

			newEntries.Add(new SystemInfoEntry(RenderingOptionsResource.SIWC_CUDA_Device_Count_Entry, info, null, SystemRequirements.CudaDeviceCountRequirement(cudaInfo)));

			if (cudaInfo == null || !cudaInfo.IsValid)
			{
				info = CommonResource.C_None;
			}
			else
			{
				// With integer division, 11020 gives major 11 and minor (11020 - 11000) / 10 = 2,
				// shown as 11.2.
				var major = cudaInfo.DriverVersion / 1000;
				var minor = (cudaInfo.DriverVersion - major * 1000) / 10;
				info = major.ToString(CultureInfo.InvariantCulture) + "." + minor.ToString(CultureInfo.InvariantCulture);
			}

			newEntries.Add(new SystemInfoEntry(RenderingOptionsResource.SIWC_CUDA_Driver_Version_Entry, info, null, SystemRequirements.CudaDriverVersionRequirement(cudaInfo)));

			// Entries stay in the order added, under one section with an empty title.
			return new SystemInfoDataContext(new[] { new SystemInfoSection(string.Empty, newEntries) });
		}

		/// <summary> Window send email clicked. </summary>
		/// <param name="sender"> Source of the event. </param>
		/// <param name="e"> Event information. </param>
		private void window_SendEmailClicked(object sender, EventArgs e)
		{
			// Sends the text from BuildSystemInfoForReport, not the on-screen entries.
			Daldarix.Common.Base.Diagnostics.Mail.SendEmail("System Diagnostic", systemInfo.BuildSystemInfoForReport());
		}
		/// <summary>
		/// Needs a prior Show or ShowDialog call, since processorEntry is set only while the data
		/// context is built.
		/// </summary>
		public void AutomaticallyDeterminePerformanceSettings()
		{
			// Relies on CapabilityLevel ordering: Attention or any higher level switches the
			// display method to Render and turns on auto-pause; lower levels leave the settings
			// unchanged.
			if (processorEntry.Level >= CapabilityLevel.Attention)
			{
				this.userSettings.DisplayMethod = DisplayMethodEnum.Render;
				this.userSettings.AutoPauseRendering = true;
			}
		}
	}
}
