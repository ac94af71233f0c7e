/*
 * Launches the offline renderer as a separate process and checks whether the renderer processes
 * are running. StartOfflineRender first turns the render output settings, product settings, device
 * configuration and host command line into one argument string. It then starts the renderer
 * executable that sits beside this assembly, in that folder, and can call back when the process
 * exits. The running checks list processes by executable name and count only those whose main
 * module path matches the expected full path.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Daldarix.Common.Base;
using Daldarix.Common.Base.ExtensionMethods;
using Daldarix.Common.Base.Renderer;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.IO;
using Daldarix.Common.Interfaces.RenderOutputSettings;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.Raytrace;
namespace Daldarix.Raytrace.RendererApi.Mapper.Offline
{
	public static class OfflineRendererStarter
	{
		/// <summary>
		/// Renderer executables are looked up in the folder of the assembly containing this code,
		/// not in the current directory.
		/// </summary>
		private static string GetOfflineRendererBasePath()
		{
			var baseLocation = Assembly.GetExecutingAssembly().Location;
			return Path.GetDirectoryName(baseLocation);
		}
		public static string GetOfflineRendererExecutablePath()
		{
			return Path.Combine(GetOfflineRendererBasePath(), "OfflineRenderer.exe");
		}

		/// <summary>
		/// These overloads combine the same file names with a folder given by the caller instead of
		/// this assembly's folder.
		/// </summary>
		public static string GetOfflineRendererExecutablePath(string absoluteDirectory)
		{
			return Path.Combine(absoluteDirectory, "OfflineRenderer.exe");
		}

		public static string GetOfflineRendererConsoleExecutablePath(string absoluteDirectory)
		{
			return Path.Combine(absoluteDirectory, "OfflineRendererConsole.exe");
		}

		/// <summary>
		/// Returns the name without its extension, which is the form Process.GetProcessesByName
		/// expects.
		/// </summary>
		public static string GetOfflineRendererExecutableName()
		{
			return "OfflineRenderer";
		}

		public static string GetOfflineRendererConsoleExecutableName()
		{
			return "OfflineRendererConsole";
		}

		public static string GetOfflineRendererConsoleExecutablePath()
		{
			return Path.Combine(GetOfflineRendererBasePath(), "OfflineRendererConsole.exe");
		}

		/// <summary>
		/// The argument string is built first, so an unsupported rendering method throws before any
		/// process starts. onComplete may be null.
		/// </summary>
		public static void StartOfflineRender(IRenderOutputSettings renderOutputSettings, IProductSettings productSettings, IRenderDeviceConfiguration deviceConfig, 
			ICommandLine commandLine, Action onComplete)
		{
			string parameters = GetParametersFromRenderDefAndProductSettings(renderOutputSettings, productSettings, deviceConfig, commandLine);
			
			SpawnProcess(parameters, onComplete);
		}

		public static string GetParametersFromRenderDefAndProductSettings(IRenderOutputSettings renderOutputSettings, IProductSettings productSettings, IRenderDeviceConfiguration deviceConfig, ICommandLine commandLine)
		{
			// The output path is OutputFolder joined with JobName plus the extension of the image
			// format, and it is passed as -out.
			var outFile = Path.Combine(renderOutputSettings.OutputSettings.OutputFolder, renderOutputSettings.OutputSettings.JobName + renderOutputSettings.MediaSettings.ImageFormat.GetExtension());
			var parameters = new StringBuilder();

			parameters.AppendFormat("-file \"{0}\"", renderOutputSettings.Filename);

			// If productSettings is null or is not IRenderingProductSettings, renderingSettings
			// stays null and no -trial flag is added.
			IRenderingSettings renderingSettings = null;
			var renderingProductSettings = productSettings as IRenderingProductSettings;
			if(renderingProductSettings != null)
			{
				renderingSettings = renderingProductSettings.RenderingSettings;
			}

			if(renderingSettings != null)
			{
				if(renderingSettings.ApplyTrialWatermark)
				{
					parameters.Append(" -trial");
				}
			}

			parameters.AppendFormat(" -out \"{0}\"", outFile);

			//Break up the requirement and pass in the iteration count or the time-out in seconds
			if(renderOutputSettings.QualitySettings.TerminationCriterion == RefineUntils.FrameCount)
			{
				parameters.AppendFormat(" -frames {0}", renderOutputSettings.QualitySettings.FrameCount);
			}
			else if(renderOutputSettings.QualitySettings.TerminationCriterion == RefineUntils.TimeLimit)
			{
				// The time limit is turned from milliseconds into seconds by dividing by 1000.
				parameters.AppendFormat(" -time {0}", renderOutputSettings.QualitySettings.RenderMilliseconds / 1000);
			}

			parameters.AppendFormat(" -res {0} {1}", renderOutputSettings.SizeSettings.ReferenceWidthPixels, renderOutputSettings.SizeSettings.ReferenceHeightPixels);

			// The two engine checks are independent, and any other engine adds neither flag.
			if (renderOutputSettings.RenderEngine == RenderEngine.Stellar)
			{
				parameters.Append(" -stellar");
			}

			if (renderOutputSettings.RenderEngine == RenderEngine.ProRender)
			{
				parameters.Append(" -prorender");
			}

			parameters.Append(" -renderer " + renderOutputSettings.QualitySettings.RenderingMethod.ToString());
			parameters.Append(string.Format(" -tilingStrategy {0}", renderOutputSettings.TilingStrategy));

			// This check runs after -renderer is appended, but the exception throws away the whole
			// builder.
			if (renderOutputSettings.QualitySettings.RenderingMethod == RenderingMethodEnum.Unknown)
			{
				throw new NotSupportedException();
			}

			if (renderOutputSettings.DeleteFileWhenComplete)
			{
				parameters.Append(" -delWhenDone ");
			}

			if (renderOutputSettings.AnimationTime != 0.0f)
			{
				// float.ToString() formats with the current culture, so the decimal separator
				// follows the machine's settings.
				parameters.Append(" -attime "+  renderOutputSettings.AnimationTime.ToString());
			}

			if (renderOutputSettings.CaptureMode == RenderOutputCaptureMode.Animation)
			{
				bool isotropic = renderOutputSettings.AnimationSettings.AnimationType == RenderOutputAnimationType.Video;

				// The start frame is one-based. With a start of 0 s, an end of 2 s and 30 frames
				// per second, the range is 1 to 60. Math.Round rounds midpoints to even here.
				int frameStart = (int)Math.Round(renderOutputSettings.AnimationSettings.AnimationStartTime.TotalSeconds * renderOutputSettings.AnimationFramesPerSecond) + 1;
				int frameEnd = (int)Math.Round(renderOutputSettings.AnimationSettings.AnimationEndTime.TotalSeconds * renderOutputSettings.AnimationFramesPerSecond);

				// The third value is y only for the Video animation type, and only that type also
				// adds the video extension.
				parameters.AppendFormat(" -animation {0} {1} {2} {3}", frameStart, frameEnd, isotropic ? "y" : "n", renderOutputSettings.AnimationFramesPerSecond);
				if (isotropic)
				{
					parameters.AppendFormat(" -animExtension {0}", renderOutputSettings.MediaSettings.VideoFormat);
				}
			}
			else
			{
				// Outside animation, at most one flag is chosen, in this order: cameras, then
				// configurations, then panoramic or panoturntable capture. If none applies, no
				// flag is added.
				if (renderOutputSettings.OutputSettings.Cameras.Any())
				{
					parameters.Append(" -allcameras");
				}
				else
				{
					if (renderOutputSettings.OutputSettings.Configurations.Any())
					{
						parameters.Append(" -allconfigurations");
					}
					else if(renderOutputSettings.CaptureMode == RenderOutputCaptureMode.Panoramic)
					{
						parameters.Append(" -panoramic");
					}
					else if (renderOutputSettings.CaptureMode == RenderOutputCaptureMode.Panoturntable)
					{
						parameters.Append(" -panoturntable");
					}
				}
			}
			
			if(renderOutputSettings.QualitySettings.RenderPassesOptions != RenderLayers.None)
			{
				parameters.AppendFormat(" -outputpasses {0}", (int)renderOutputSettings.QualitySettings.RenderPassesOptions);
			}
			
			// Only the presence of the multigpu option on the host command line matters here, not
			// its value.
			if(commandLine.GetOption("multigpu") != null)
			{
				parameters.Append(" -multigpu");
			}

			// A null device configuration adds no CPU or GPU flags. A disabled CPU sends -nocpu
			// without any load values.
			if(deviceConfig != null)
			{
				if(!deviceConfig.IsCpuEnabled)
				{
					parameters.Append(" -nocpu");
				}
				else
				{
					parameters.AppendFormat(" -cpuload {0}", deviceConfig.CpuLoad);
					parameters.AppendFormat(" -maxCpuload {0}", deviceConfig.MaximumCpuLoad);
				}

				// Both GPU flags are written even when their lists are empty, and null entries are
				// skipped. Device 0 enabled and device 1 disabled give -enabledGpus 0
				// -disabledGpus 1.
				if (deviceConfig.GpuDevices != null)
				{
					var enabledDevices = deviceConfig.GpuDevices.Where(g => g != null && g.IsEnabled);
					parameters.Append(" -enabledGpus");
					foreach (var device in enabledDevices)
					{
						parameters.AppendFormat(" {0}", device.Id);
					}

					var disabledDevices = deviceConfig.GpuDevices.Where(g => g != null && !g.IsEnabled);
					parameters.Append(" -disabledGpus");
					foreach (var device in disabledDevices)
					{
						parameters.AppendFormat(" {0}", device.Id);
					}
				}
			}


			return parameters.ToString();
		}

		static void SpawnProcess(string parameters, Action onComplete)
		{
			// The working directory is the renderer's own folder, so relative paths inside the
			// renderer resolve there.
			var startInfo = new ProcessStartInfo(GetOfflineRendererExecutablePath(), parameters);
			startInfo.CreateNoWindow = true;
			startInfo.WorkingDirectory = Path.GetDirectoryName(GetOfflineRendererExecutablePath());
			Process renderProcess = new Process();
			renderProcess.StartInfo = startInfo;
			if (onComplete != null)
			{
				// EnableRaisingEvents must be set for Exited to fire, and the handler may run on a
				// thread other than the caller's. Start returns without waiting for the process to
				// finish.
				renderProcess.EnableRaisingEvents = true;
				renderProcess.Exited += (o, a) => 
										{
										    onComplete.Invoke();
										};
			}
			renderProcess.Start();
		}

		public static bool IsOfflineRendererRunning()
		{
			return IsRendererProcessRunning(GetOfflineRendererExecutableName(), OfflineRendererStarter.GetOfflineRendererExecutablePath());
		}

		public static bool IsOfflineRendererConsoleRunning()
		{
			return IsRendererProcessRunning(GetOfflineRendererConsoleExecutableName(), OfflineRendererStarter.GetOfflineRendererConsoleExecutablePath());
		}

		/// <summary>
		/// Any failure while listing processes is reported as not running.
		/// </summary>
		static bool IsRendererProcessRunning(string exeName, string exeFullPath)
		{
			try
			{
				return IsRendererProcessRunning(Process.GetProcessesByName(exeName), exeFullPath);
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// A process counts only if its main module path matches exeFullPath case-insensitively, so
		/// executables with the same name in other folders are ignored. Reading MainModule can
		/// throw for processes this one cannot inspect, and those are skipped.
		/// </summary>
		static bool IsRendererProcessRunning(Process[] procs, string exeFullPath)
		{
			foreach (var proc in procs)
			{
				try
				{
					if (proc?.MainModule != null && Path.GetFullPath(proc.MainModule.FileName).Equals(exeFullPath, StringComparison.OrdinalIgnoreCase))
					{
						return true;
					}
				}
				catch (Exception)
				{
				}
			}
			return false;
		}
	}
}
