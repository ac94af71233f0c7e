/*
 * Gathers hardware and OS facts once, in the constructor, and exposes them through read-only
 * properties. Initialize queries WMI for the OS, processor, computer system, video controllers and
 * logical disks. It also runs a helper executable over a named pipe to get CPU, Vulkan and CUDA
 * data. It then merges the WMI, DirectX, Vulkan and CUDA views of each GPU into gpuInfoList, which
 * the GPU predicates and the report text read. Values that cannot be read are mostly left at -1 or
 * null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Daldarix.Common.Base.ExtensionMethods;
using Daldarix.Common.Base.PathSettings;
using Newtonsoft.Json;

namespace Daldarix.Common.Base.Diagnostics;

public class SystemInfo : ISystemInfo
{
	[Obfuscation(Exclude = true)]
	private enum SystemComponent
	{
		DiskDrive,
		OperatingSystem,
		Processor,
		ComputerSystem,
		Graphics,
		LogicalDisk
	}

	private readonly IDirectXInfo        directXInfo;
	private          string              osName = string.Empty;
	private          int                 osVersionMajor;
	private          int                 osVersionMinor;
	private          int                 osLatestServicePack;
	/// <summary>
	/// Total physical memory in megabytes after BytesToMegabytes, or -1 when it is unknown.
	/// </summary>
	private          long                sysMemory;
	private          string              processorName = string.Empty;
	private          float               processorClockSpeed;
	private          int                 numProcessors;
	private          int                 numLogicalProcessors;
	private          bool                supportsAvx2;
	/// <summary>
	/// Free space, in megabytes, on the drive that holds FolderPaths.TempViz. It is -1 when
	/// unreadable and stays 0 if no disk matched.
	/// </summary>
	private          long                freeDiskSpace;
	/// <summary>
	/// Built in Initialize from paired WMI and DirectX entries. Entries are later replaced in place
	/// by Vulkan, CUDA or LanletraGpuInfo wrappers.
	/// </summary>
	private          List<IGpuInfo>      gpuInfoList;
	public           string              OperatingSystem                => osName;
	public           int                 OperatingSystemVersionMajor    => osVersionMajor;
	public           int                 OperatingSystemVersionMinor    => osVersionMinor;
	public           int                 OperatingSystemLatestServicePack => osLatestServicePack;
	public           long                DiskSpaceAvailable             => freeDiskSpace;
	public           string              ProcessorName                  => processorName;
	public           long                SystemMemory                   => sysMemory;
	public           float               ProcessorClockSpeed            => processorClockSpeed;
	public           int                 NumberOfProcessors             => numProcessors;
	public           int                 NumberOfLogicalProcessors      => numLogicalProcessors;
	public           bool                SupportsAvx2                   => supportsAvx2;
	public           IEnumerable<IGpuInfo> GpuInfoList                  => gpuInfoList;
	public IntrinsicsDataWrapper Intrinsics { get; private set; }

	public long MaxGpuMemory
	{
		get
		{
			// With no GPUs this returns 0, because Max throws on an empty sequence.
			if (!GpuInfoList.Any())
			{
				return 0L;
			}
			return GpuInfoList.Max((IGpuInfo x) => x.DedicatedVideoMemory).BytesToMegabytes(512);
		}
	}

	public bool HasMinVulkanSupport
	{
		get
		{
			return GpuInfoList.OfType<IVulkanGpuInfo>().Any((IVulkanGpuInfo x) => x.VulkanVersion >= HardwareRequirements.RequiredVulkanVersion);
		}
	}

	public bool HasNvidiaGpus
	{
		get
		{
			return GpuInfoList.Any((IGpuInfo x) => x.Vendor == GpuVendor.Nvidia);
		}
	}

	public bool HasLanletraGpus
	{
		get
		{
			return GpuInfoList.Any((IGpuInfo x) => x.Vendor == GpuVendor.Lanletra);
		}
	}

	public bool HasCudaGpus
	{
		get
		{
			return GpuInfoList.OfType<ICudaGpuInfo>().Any();
		}
	}

	public bool CudaDriverIsValid
	{
		get
		{
			return GpuInfoList.OfType<ICudaGpuInfo>().Any((ICudaGpuInfo x) => x.CudaDriverVersion >= 12020);
		}
	}

	public bool ComputeCapabilityIsValid
	{
		get
		{
			return GpuInfoList.OfType<ICudaGpuInfo>().Any((ICudaGpuInfo x) => x.CudaComputeCapability >= HardwareRequirements.RequiredComputeCapability);
		}
	}

	public bool ComputeCapabilityStellarFastIsValid
	{
		get
		{
			bool result = false;
			// True if any CUDA GPU meets the StellarFast compute capability or any LANLETRA GPU reports
			// the HybridPro requirements; the non-short-circuit | evaluates both queries.
			return result | GpuInfoList.OfType<ICudaGpuInfo>().Any((ICudaGpuInfo x) => x.CudaComputeCapability >= HardwareRequirements.RequiredComputeCapabilityStellarFast) | GpuInfoList.OfType<LanletraGpuInfo>().Any((LanletraGpuInfo x) => x.SupportsHybridProRequirements);
		}
	}

	public bool HasHeterogeneousCudaGpus
	{
		get
		{
			// Groups CUDA GPUs by compute capability major version. Majors 8 and 8 form one group
			// (false); majors 8 and 7 form two groups (true).
			return GpuInfoList.OfType<ICudaGpuInfo>().GroupBy((ICudaGpuInfo x) => x.CudaComputeCapability.Major).Count() > 1;
		}
	}

	public bool IsInVM { get; private set; }

	public bool HasGpuAcceleration => directXInfo.HasGpuAcceleration;

	/// <summary>
	/// Everything is gathered here synchronously, including up to two 5-second waits on
	/// Intrinsics.exe.
	/// </summary>
	public SystemInfo(IDirectXInfo directXInfo)
	{
		this.directXInfo = directXInfo;
		Initialize();
	}

	/// <summary>
	/// Writes one line each for OS, CPU, RAM and disk, each followed by the text SystemRequirements
	/// returns for that value. It then writes one line per GPU, adding CUDA and Vulkan details when
	/// the GPU carries them.
	/// </summary>
	public string BuildSystemInfoForReport()
	{
		StringBuilder stringBuilder = new StringBuilder();
		stringBuilder.Append("OS: " + OperatingSystem);
		// -1 marks an unknown service pack, so no service pack is printed.
		if (OperatingSystemLatestServicePack >= 0)
		{
			stringBuilder.Append($" Service Pack {OperatingSystemLatestServicePack}");
		}
		stringBuilder.Append(" - ");
		stringBuilder.Append(SystemRequirements.OperatingSystemRequirement(OperatingSystemVersionMajor, OperatingSystemVersionMinor, OperatingSystemLatestServicePack));
		stringBuilder.Append(Environment.NewLine);
		if (SystemInformation.TerminalServerSession)
		{
			stringBuilder.AppendFormat("Running in Remote Desktop session!");
			stringBuilder.Append(Environment.NewLine);
		}
		stringBuilder.Append($"CPU: {NumberOfProcessors} x {ProcessorName}");
		stringBuilder.Append(" - ");
		stringBuilder.Append(SystemRequirements.ProcessorRequirement(ProcessorName, ProcessorClockSpeed, NumberOfLogicalProcessors));
		stringBuilder.Append(Environment.NewLine);
		System.Diagnostics.Process currentProcess = System.Diagnostics.Process.GetCurrentProcess();
		// SystemMemory is in megabytes, so dividing by 1024 gives whole gigabytes: 16384 MB prints
		// as 16 GB.
		stringBuilder.Append($"RAM: {SystemMemory / 1024} GB overall, {currentProcess.WorkingSet64.BytesToMegabytes()} MB used by {currentProcess.ProcessName}");
		stringBuilder.Append(" - ");
		stringBuilder.Append(SystemRequirements.SystemMemoryRequirement(SystemMemory));
		stringBuilder.Append(Environment.NewLine);
		stringBuilder.AppendFormat($"HD: {DiskSpaceAvailable / 1024} GB free disk space");
		stringBuilder.Append(" - ");
		stringBuilder.Append(SystemRequirements.DiskSpaceRequirement(DiskSpaceAvailable));
		stringBuilder.Append(Environment.NewLine);
		int gpuNumber = 1;
		foreach (IGpuInfo gpuInfo in GpuInfoList)
		{
			stringBuilder.Append($"GPU {gpuNumber++}: {gpuInfo.Description}, {gpuInfo.DedicatedVideoMemory.BytesToMegabytes()} MB, Driver version: {gpuInfo.DriverVersion}");
			if (gpuInfo is ICudaGpuInfo cudaGpuInfo)
			{
				stringBuilder.Append($", CUDA version: {cudaGpuInfo.CudaDriverVersion}, CUDA compute capability {cudaGpuInfo.CudaComputeCapability.ToString(2)}");
			}
			if (gpuInfo is IVulkanGpuInfo vulkanGpuInfo)
			{
				stringBuilder.Append(", Vulkan Version Support: " + vulkanGpuInfo.VulkanVersion.ToString(2));
			}
			stringBuilder.Append(Environment.NewLine);
		}
		return stringBuilder.ToString();
	}

	private void Initialize()
	{
		// Only the first Win32_OperatingSystem instance is read.
		IList<ManagementObject> componentInfo = GetComponentInfo(SystemComponent.OperatingSystem);
		if (componentInfo != null && componentInfo.Count > 0)
		{
			string[] parts;
			if (componentInfo[0]["name"] != null)
			{
				// Keeps the text before the first '|' and drops the rest.
				parts = componentInfo[0]["name"].ToString().Split('|');
				if (parts.Length >= 1)
				{
					osName = parts[0];
				}
			}
			osVersionMajor = -1;
			if (componentInfo[0]["Version"] != null)
			{
				// A version like "10.0.19045" gives major 10 and minor 0, and the build part is
				// ignored. If Version is absent, minor keeps its default of 0.
				parts = componentInfo[0]["Version"].ToString().Split('.');
				if (parts.Length >= 1 && !int.TryParse(parts[0], out osVersionMajor))
				{
					osVersionMajor = -1;
				}
				if (parts.Length >= 2 && !int.TryParse(parts[1], out osVersionMinor))
				{
					osVersionMinor = -1;
				}
			}
			osLatestServicePack = -1;
			if (componentInfo[0]["CSDVersion"] != null)
			{
				// A CSDVersion such as "Service Pack 3" splits into three words, and the third
				// word gives 3. Any shorter string leaves the value at -1.
				parts = componentInfo[0]["CSDVersion"].ToString().Split(' ');
				if (parts.Length >= 3 && !int.TryParse(parts[2], out osLatestServicePack))
				{
					osLatestServicePack = -1;
				}
			}
			sysMemory = -1L;
			IList<ManagementObject> computerSystemInfo = GetComponentInfo(SystemComponent.ComputerSystem);
			// This applies the same null and count check used for the other queries, so an
			// empty or failed ComputerSystem query leaves the memory at -1.
			if (computerSystemInfo != null && computerSystemInfo.Count > 0 && computerSystemInfo[0]["TotalPhysicalMemory"] != null)
			{
				if (!long.TryParse(computerSystemInfo[0]["TotalPhysicalMemory"].ToString(), out var totalMemory))
				{
					sysMemory = -1L;
				}
				else
				{
					sysMemory = totalMemory.BytesToMegabytes();
				}
			}
		}
		else
		{
			osName = null;
			osVersionMajor = -1;
			osLatestServicePack = -1;
			sysMemory = -1L;
		}
		componentInfo = GetComponentInfo(SystemComponent.Processor);
		if (componentInfo != null && componentInfo.Count > 0)
		{
			if (componentInfo[0]["name"] != null)
			{
				processorName = componentInfo[0]["name"].ToString();
			}
			processorClockSpeed = -1f;
			if (componentInfo[0]["MaxClockSpeed"] != null)
			{
				if (!long.TryParse(componentInfo[0]["MaxClockSpeed"].ToString(), out var maxClockSpeed))
				{
					processorClockSpeed = -1f;
				}
				else
				{
					// MaxClockSpeed is divided by 1024, so 3600 becomes about 3.52.
					processorClockSpeed = (float)maxClockSpeed / 1024f;
				}
			}
		}
		else
		{
			processorName = string.Empty;
			processorClockSpeed = -1f;
		}
		componentInfo = GetComponentInfo(SystemComponent.ComputerSystem);
		if (componentInfo != null && componentInfo.Count > 0)
		{
			numProcessors = -1;
			if (componentInfo[0]["NumberOfProcessors"] != null)
			{
				if (!int.TryParse(componentInfo[0]["NumberOfProcessors"].ToString(), out numProcessors))
				{
					numProcessors = -1;
				}
				// Logical processors are read only when NumberOfProcessors is present and the OS
				// major version is above 5, or is 5 with a service pack above 2. Otherwise the
				// field keeps its default of 0.
				if ((osVersionMajor > 5 || (osVersionMajor == 5 && osLatestServicePack > 2)) && componentInfo[0]["NumberOfLogicalProcessors"] != null && !int.TryParse(componentInfo[0]["NumberOfLogicalProcessors"].ToString(), out numLogicalProcessors))
				{
					numLogicalProcessors = -1;
				}
			}
			foreach (ManagementObject computerSystem in componentInfo)
			{
				// Flags a VM when any instance has manufacturer "microsoft corporation" with
				// VIRTUAL in the model, a manufacturer containing "vmware", or a model of exactly
				// "VirtualBox". The first match ends the scan.
				string manufacturer = computerSystem["Manufacturer"].ToString().ToLower();
				if ((manufacturer == "microsoft corporation" && computerSystem["Model"].ToString().ToUpperInvariant().Contains("VIRTUAL")) || manufacturer.Contains("vmware") || computerSystem["Model"].ToString() == "VirtualBox")
				{
					IsInVM = true;
					break;
				}
			}
		}
		else
		{
			numProcessors = -1;
			numLogicalProcessors = -1;
		}
		// This must run before the AVX2, Vulkan and CUDA steps below, which read Intrinsics. A
		// failed run leaves Intrinsics null.
		GetIntrinsicsData();
		// Without intrinsics data, AVX2 support is assumed.
		supportsAvx2 = Intrinsics?.CpuInfo?.AVX2 ?? true;
		List<IWmiGpuInfo> wmiGpuInfos = new List<IWmiGpuInfo>();
		componentInfo = GetComponentInfo(SystemComponent.Graphics);
		if (componentInfo != null && componentInfo.Count > 0)
		{
			// An exception stops collecting further controllers, and the entries already added
			// stay in the list.
			try
			{
				foreach (ManagementObject videoController in componentInfo)
				{
					wmiGpuInfos.Add(new WmiGpuInfo(DeviceIdFromWmiPNPDeviceID(videoController["PNPDeviceID"]?.ToString()), videoController["Description"]?.ToString(), videoController["AdapterCompatibility"]?.ToString(), videoController["DriverVersion"]?.ToString()));
				}
			}
			catch (Exception exception)
			{
				Log.Warn("Could not get graphics adapter info via WMI", exception);
			}
		}
		// These copies are consumed as matches are made, so each DirectX entry and each Vulkan
		// device is paired with at most one GPU.
		List<IDxGpuInfo> dxGpuInfos = new List<IDxGpuInfo>(directXInfo.GpuInfoList);
		List<VulkanDeviceWrapper> vulkanDevices = new List<VulkanDeviceWrapper>(Intrinsics?.VulkanDevices ?? Array.Empty<VulkanDeviceWrapper>());
		gpuInfoList = new List<IGpuInfo>();
		foreach (IWmiGpuInfo wmiGpuInfo in wmiGpuInfos)
		{
			// A WMI controller with no DirectX entry of the same device id is dropped entirely.
			int dxIndex = dxGpuInfos.FindIndex((IDxGpuInfo x) => x.DeviceId.Equals(wmiGpuInfo.DeviceId));
			if (dxIndex < 0)
			{
				continue;
			}
			IGpuInfo gpuInfo = new GpuInfo(wmiGpuInfo, dxGpuInfos[dxIndex]);
			dxGpuInfos.RemoveAt(dxIndex);
			// Vulkan matching tries the LUID first, then a name equal to the WMI description, then
			// a WMI description that contains the Vulkan name. The first one that hits wins.
			int vulkanIndex = vulkanDevices.FindIndex((VulkanDeviceWrapper x) => x.Luid.Equals(gpuInfo.Luid));
			if (vulkanIndex < 0)
			{
				vulkanIndex = vulkanDevices.FindIndex((VulkanDeviceWrapper x) => string.Equals(x.DeviceName, wmiGpuInfo.Description));
			}
			if (vulkanIndex < 0)
			{
				vulkanIndex = vulkanDevices.FindIndex((VulkanDeviceWrapper x) => wmiGpuInfo.Description.Contains(x.DeviceName));
			}
			if (vulkanIndex >= 0)
			{
				gpuInfo = new VulkanGpuInfo(gpuInfo, vulkanDevices[vulkanIndex]);
				vulkanDevices.RemoveAt(vulkanIndex);
			}
			gpuInfoList.Add(gpuInfo);
		}
		// Leftover DirectX entries that share a device id with a built GPU add their LUIDs to it
		// as alternatives. CUDA matching below can then still find that GPU by a different LUID.
		if (dxGpuInfos.Count > 0)
		{
			foreach (IGpuInfo existingGpuInfo in gpuInfoList)
			{
				dxGpuInfos.Where((IDxGpuInfo x) => x.DeviceId.Equals(existingGpuInfo.DeviceId)).ForEach(delegate(IDxGpuInfo y)
				{
					existingGpuInfo.AlternativeLuids.Add(y.Luid);
				});
			}
		}
		if (Intrinsics?.CudaInfo?.IsValid ?? false)
		{
			int driverVersion = Intrinsics.CudaInfo.DriverVersion;
			List<CudaDeviceWrapper> cudaDevices = new List<CudaDeviceWrapper>(Intrinsics.CudaDevices);
			foreach (CudaDeviceWrapper cudaDevice in cudaDevices)
			{
				long luid = cudaDevice.Luid;
				// Only Vulkan GPUs not yet wrapped for CUDA are candidates, so each GPU takes at
				// most one CUDA device. The direct LUID match is tried before the alternative
				// LUIDs.
				int gpuIndex = gpuInfoList.FindIndex((IGpuInfo x) => !(x is ICudaGpuInfo) && x is IVulkanGpuInfo && x.Luid.Equals(luid));
				if (gpuIndex < 0)
				{
					gpuIndex = gpuInfoList.FindIndex((IGpuInfo x) => !(x is ICudaGpuInfo) && x is IVulkanGpuInfo && x.AlternativeLuids.Contains(luid));
				}
				if (gpuIndex >= 0)
				{
					gpuInfoList[gpuIndex] = new CudaGpuInfo(gpuInfoList[gpuIndex] as IVulkanGpuInfo, cudaDevice, driverVersion);
					gpuInfoList[gpuIndex].AlternativeLuids.Clear();
				}
			}
			// Fallback when the DirectX merge produced no GPU. Each CUDA device is built from the
			// first Vulkan device and the first WMI controller whose names contain the CUDA name,
			// and it is skipped if either one is missing.
			if (!gpuInfoList.Any() && cudaDevices.Any())
			{
				foreach (CudaDeviceWrapper cudaDevice in cudaDevices)
				{
					string cudaGpuName = cudaDevice.DeviceName;
					VulkanDeviceWrapper vulkanDeviceWrapper = vulkanDevices.FirstOrDefault((VulkanDeviceWrapper x) => x.DeviceName.Contains(cudaGpuName));
					IWmiGpuInfo wmiMatch = wmiGpuInfos.FirstOrDefault((IWmiGpuInfo x) => x.Description.Contains(cudaGpuName));
					if (vulkanDeviceWrapper != null && wmiMatch != null)
					{
						gpuInfoList.Add(new CudaGpuInfo(wmiMatch, vulkanDeviceWrapper, cudaDevice, driverVersion));
					}
				}
			}
		}
		for (int i = 0; i < gpuInfoList.Count; i++)
		{
			IGpuInfo candidate = gpuInfoList[i];
			// LANLETRA GPUs are wrapped only if Vulkan matched, since LanletraGpuInfo is built from
			// IVulkanGpuInfo.
			if (candidate.Vendor == GpuVendor.Lanletra && candidate is IVulkanGpuInfo info)
			{
				gpuInfoList[i] = new LanletraGpuInfo(info);
			}
		}
		// Takes the temp path's drive letter, so "C:\Temp" gives "c:". It is compared
		// case-insensitively with each disk's DeviceID; disks that don't match are skipped.
		string tempDrive = FolderPaths.TempViz.Substring(0, 2).ToLower();
		componentInfo = GetComponentInfo(SystemComponent.LogicalDisk);
		if (componentInfo != null)
		{
			foreach (ManagementObject logicalDisk in componentInfo)
			{
				if (logicalDisk["DeviceID"] != null)
				{
					if (!tempDrive.Equals(logicalDisk["DeviceID"].ToString().ToLower()))
					{
						continue;
					}
					if (!long.TryParse(logicalDisk["FreeSpace"].ToString(), out var freeSpace))
					{
						freeDiskSpace = -1L;
					}
					else
					{
						freeDiskSpace = freeSpace.BytesToMegabytes();
					}
				}
				else
				{
					freeDiskSpace = -1L;
				}
			}
		}
		else
		{
			freeDiskSpace = -1L;
		}
		// Logged last because the report reads every field set above.
		Log.Info("\n\n" + BuildSystemInfoForReport());
	}

	private void GetIntrinsicsData()
	{
		// Intrinsics.exe is expected beside the running executable.
		string intrinsicsPath = Path.Combine(Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName), "Intrinsics.exe");
		Log.Info("Looking for Intrinsics.exe at: {0}", intrinsicsPath);
		if (!File.Exists(intrinsicsPath))
		{
			Log.Error("Failed to find Intrinsics.exe.  GPU raytracing will not be supported.");
			return;
		}
		using System.Diagnostics.Process process = new System.Diagnostics.Process
		{
			StartInfo = 
			{
				FileName = intrinsicsPath,
				Arguments = "IntrinsicsDataPipe",
				UseShellExecute = false,
				RedirectStandardOutput = false,
				CreateNoWindow = true
			}
		};
		try
		{
			if (!process.Start())
			{
				Log.Error("Failed to start Intrinsics process.");
				return;
			}
			// The pipe name matches the argument passed to the process, and this server side only
			// reads.
			using (NamedPipeServerStream namedPipeServerStream = new NamedPipeServerStream("IntrinsicsDataPipe", PipeDirection.In))
			{
				Log.Info("Waiting for Intrinsics...");
				// Waits 5 seconds for the helper to connect. On timeout, Intrinsics stays null,
				// and the exit code is logged if the helper has already quit.
				if (!namedPipeServerStream.WaitForConnectionAsync().Wait(5000))
				{
					Log.Warn("Timed out waiting for Intrinsics to connect.");
					if (process.HasExited)
					{
						Log.Error($"Intrinsics.exe crashed or exited with code {process.ExitCode}");
					}
					return;
				}
				using (StreamReader streamReader = new StreamReader(namedPipeServerStream))
				{
					// Reads until the helper closes its end of the pipe, then deserializes the
					// whole text in one step.
					string json = streamReader.ReadToEnd();
					Log.Info("Received JSON from Intrinsics.");
					Log.Debug(json);
					Intrinsics = JsonConvert.DeserializeObject<IntrinsicsDataWrapper>(json);
				}
			}
			// The helper gets another 5 seconds to exit before it is killed.
			if (!process.WaitForExit(5000))
			{
				Log.Error("Intrinsics process did not exit within timeout.");
				process.Kill();
			}
		}
		catch (Exception ex)
		{
			// Any failure is logged and leaves Intrinsics unchanged, normally null.
			Log.Error("Exception: " + ex.Message);
		}
	}

	/// <summary>
	/// Runs SELECT * on the WMI class for the component and returns every instance. It returns null
	/// for an unmapped component or when the query throws, so callers check for null as well as for
	/// an empty list.
	/// </summary>
	private IList<ManagementObject> GetComponentInfo(SystemComponent component)
	{
		List<ManagementObject> result = new List<ManagementObject>();
		string className = ToWMIQueryString(component);
		if (className != null)
		{
			try
			{
				ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM " + className);
				result.AddRange(searcher.Get().Cast<ManagementObject>());
			}
			catch (InvalidCastException ex)
			{
				Console.WriteLine(ex.Message);
				return null;
			}
			catch (Exception ex2)
			{
				Console.WriteLine(ex2.Message);
				return null;
			}
		}
		else
		{
			return null;
		}
		return result;
	}

	private string ToWMIQueryString(SystemComponent component)
	{
		string result = null;
		switch (component)
		{
		case SystemComponent.DiskDrive:
			result = "Win32_DiskDrive";
			break;
		case SystemComponent.OperatingSystem:
			result = "Win32_OperatingSystem";
			break;
		case SystemComponent.Processor:
			result = "Win32_Processor";
			break;
		case SystemComponent.ComputerSystem:
			result = "Win32_ComputerSystem";
			break;
		case SystemComponent.Graphics:
			result = "Win32_VideoController";
			break;
		case SystemComponent.LogicalDisk:
			result = "Win32_LogicalDisk";
			break;
		}
		return result;
	}

	/// <summary>
	/// Parses the four hex digits after "DEV_": "PCI\VEN_ABCD&amp;DEV_1A2B&amp;..." gives 0x1A2B =
	/// 6699. It returns -1 when the prefix is absent or sits at position 0, or when parsing fails.
	/// </summary>
	private int DeviceIdFromWmiPNPDeviceID(string pnpDeviceId)
	{
		int result = -1;
		string prefix = "DEV_";
		int index = pnpDeviceId.IndexOf(prefix, StringComparison.InvariantCulture);
		if (index > 0)
		{
			try
			{
				result = Convert.ToInt32(pnpDeviceId.Substring(index + prefix.Length, 4), 16);
			}
			catch (Exception ex)
			{
				Log.Error(ex.Message);
			}
		}
		return result;
	}
}
