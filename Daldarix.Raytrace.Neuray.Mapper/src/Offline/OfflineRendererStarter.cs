/*
 * Builds the command line for a separate offline renderer executable from a render definition, the
 * product's rendering settings, the device configuration and the host's own command line, then
 * launches that executable with it. The executables are looked up in the directory of the assembly
 * holding this code, so the renderer must be deployed beside it. Running-instance checks find
 * processes by name and then compare their full image path with that directory's executable, so
 * copies installed elsewhere do not count.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;

using Daldarix.Cloud.Common;
using Daldarix.Exchange.Imaging.Types;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.IO;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Base.Net;
using Daldarix.Common.Base.Types;
using Image = Daldarix.Exchange.Imaging.Types.Image;
using Daldarix.Raytrace.Neuray.Mapper.Mappers;
using Daldarix.Common.Interfaces.Offline;
using System.Collections.Generic;
using Daldarix.Common.Interfaces.Neuray;

namespace Daldarix.Raytrace.Neuray.Mapper.Offline
{
	public static class OfflineRendererStarter
	{
		private static string GetOfflineRendererBasePath()
		{
			return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
		}

		public static string GetOfflineRendererExecutablePath()
		{
			return Path.Combine(GetOfflineRendererBasePath(), "OfflineRenderer.exe");
		}

		public static string GetOfflineRendererExecutablePath(String absoluteDirectory)
		{
			return Path.Combine(absoluteDirectory, "OfflineRenderer.exe");
		}

		public static string GetOfflineRendererConsoleExecutablePath(String absoluteDirectory)
		{
			return Path.Combine(absoluteDirectory, "OfflineRendererConsole.exe");
		}

		/// <summary>
		/// Returned without the ".exe" extension because Process.GetProcessesByName matches on the
		/// bare process name.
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
		/// The renderer is started and this method returns at once; onComplete, if given, runs
		/// later when that process exits.
		/// </summary>
		public static void StartOfflineRender(RenderDefinition def, IProductSettings productSettings,  INeurayDeviceConfiguration deviceConfig, ICommandLine commandLine, Action onComplete)
		{
			string parameters = GetParametersFromRenderDefAndProductSettings(def, productSettings, deviceConfig, commandLine);

			SpawnProcess(parameters, onComplete);
		}

		/// <summary>
		/// Appends each switch to one string, quoting the two paths so spaces survive. For example,
		/// OutputPath C:\out, OutputPrefix img and OutputExtension .png give -out "C:\out\img.png";
		/// the extension is concatenated as is, so it must carry its own dot.
		/// </summary>
		public static string GetParametersFromRenderDefAndProductSettings(RenderDefinition def, IProductSettings productSettings, INeurayDeviceConfiguration deviceConfig, ICommandLine commandLine)
		{			
			string outputFile = Path.Combine(def.OutputPath, def.OutputPrefix + def.OutputExtension);
			StringBuilder parameters = new StringBuilder();

			parameters.AppendFormat("-file \"{0}\"", def.Filename);

			IRenderingSettings renderingSettings = null;
			// Only settings exposing IRenderingProductSettings can turn on the trial watermark;
			// any other settings object, or null, leaves renderingSettings null and -trial is left
			// out.
			IRenderingProductSettings unlockableSettings = productSettings as IRenderingProductSettings;
			if (unlockableSettings != null)
			{
				renderingSettings = unlockableSettings.RenderingSettings;
			}

			if (renderingSettings != null)
			{
				if (renderingSettings.ApplyTrialWatermark)
				{
					parameters.Append(" -trial");
				}
			}

			parameters.AppendFormat(" -out \"{0}\"", outputFile);

			// At most one stop condition is passed: frames for FrameCount, total seconds for
			// TimeLimit (a 90 second limit gives -time 90), and neither for any other value.
			if (def.RefineUntil == RefineUntils.FrameCount)
			{
				parameters.AppendFormat(" -frames {0}", def.FrameCount);
			}
			else if (def.RefineUntil == RefineUntils.TimeLimit)
			{
				parameters.AppendFormat(" -time {0}", def.RenderTime.TotalSeconds);
			}

			// we won't have a valid resolution if we've been selected via "Export image"
			parameters.AppendFormat(" -res {0} {1}", def.Resolution.x, def.Resolution.y);

			if (def.EnableStellar)
			{
				parameters.Append(" -stellar");
			}

			if(def.RenderEngine == RenderEngine.ProRender)
			{
				parameters.Append(" -prorender");
			}

			parameters.Append(" -renderer " + def.RendererSelection.ToRendererName());

			if (def.RendererSelection == RenderingMethodEnum.Cluster)
			{
				parameters.Append(" " + RenderPresets.AsCommandLineArgument(RenderPresets.IrayCloudOffline, def.ClusterHeadNode)); 								
			}
			
			if (def.DeleteFileWhenComplete)
			{
				parameters.Append(" -delWhenDone ");
			}

			// Zero means no -attime switch is sent.
			if (def.AnimationTime != 0f)
			{
				parameters.Append(" -attime " + def.AnimationTime);
			}

			// Only the first matching command type in this chain adds its block. Turntable angles
			// are held in radians and sent in degrees, so a StartAngle of π/2 becomes 90. The y/n
			// flag says whether to encode a movie, and only then is -animExtension added.
			if (def.Command is TurntableRenderDefinitionCommand turntableCmd)
			{
				parameters.AppendFormat(" -turntable {0} {1} {2} {3} {4} {5} {6}",
					turntableCmd.StartAngle * 180f / (float)Math.PI, turntableCmd.EndAngle * 180f / (float)Math.PI, turntableCmd.TotalFrames, turntableCmd.StartFrame, turntableCmd.EndFrame,
					(turntableCmd.DoMovieEncoding ? "y" : "n"), turntableCmd.OutputFPS);
				if (turntableCmd.DoMovieEncoding)
				{
					parameters.AppendFormat(" -animExtension {0}", turntableCmd.AnimationExtension);
				}
			}
			else if (def.Command is AnimationRenderDefinitionCommand animationCmd)
			{
				parameters.AppendFormat(" -animation {0} {1} {2} {3} {4}",
					animationCmd.StartFrame, animationCmd.EndFrame, animationCmd.TotalFrames,
					(animationCmd.DoMovieEncoding ? "y" : "n"), animationCmd.OutputFPS);
				if (animationCmd.DoMovieEncoding)
				{
					parameters.AppendFormat(" -animExtension {0}", animationCmd.AnimationExtension);
				}
			}
			else if (def.Command is AllCamerasRenderDefinitionCommand)
			{
				parameters.Append(" -allcameras");
			}
			else if (def.Command is AllConfigurationsRenderDefinitionCommand)
			{
				parameters.Append(" -allconfigurations");
			}
			else if (def.Command is SkyStudyRenderDefinitionCommand skyStudyCmd)
			{
				parameters.AppendFormat(" -skystudy {0} {1} {2} {3} {4} {5} {6}",
					skyStudyCmd.StartHour, skyStudyCmd.EndHour, skyStudyCmd.TotalFrames, skyStudyCmd.StartFrame, skyStudyCmd.EndFrame,
					(skyStudyCmd.DoMovieEncoding ? "y" : "n"), skyStudyCmd.OutputFPS);
				if (skyStudyCmd.DoMovieEncoding)
				{
					parameters.AppendFormat(" -animExtension {0}", skyStudyCmd.AnimationExtension);					
				}
			}
			else if (def.Command is PanoramicRenderDefinitionCommand)
			{
				parameters.Append(" -panoramic");
			}
			else if (def.Command is PanoTurntableRenderDefinitionCommand)
			{
				parameters.Append(" -panoturntable");
			}

			if (def.EnableRenderPasses)
			{
				parameters.AppendFormat(" -outputpasses {0}", (Int32)def.RenderPassesOptions);
			}

			// Forwards -multigpu when the host process itself was started with that option.
			if (commandLine.GetOption("multigpu") != null)
			{
				parameters.Append(" -multigpu");
			}

			// Without a device configuration no CPU or GPU switches are sent. With the CPU
			// disabled only -nocpu goes out; otherwise both the load and the maximum load are
			// passed.
			if(deviceConfig != null)
			{
				if (deviceConfig.IsCpuEnabled == false)
				{
					parameters.Append(" -nocpu");
				}
				else
				{
					parameters.AppendFormat(" -cpuload {0}", deviceConfig.CpuLoad);
					parameters.AppendFormat(" -maxCpuload {0}", deviceConfig.MaximumCpuLoad);
				}

				// Both list switches are written whenever the device list exists, even if a list
				// is empty, and null entries are skipped in both. Ids 0 enabled and 1 disabled
				// give -enabledGpus 0 -disabledGpus 1.
				if(deviceConfig.GpuDevices != null)
				{
					IEnumerable<INeurayGpuDevice> enabledGpus = deviceConfig.GpuDevices.Where(g => g != null && g.IsEnabled);

					parameters.Append(" -enabledGpus");
					foreach (var gpu in enabledGpus)
					{
						parameters.AppendFormat(" {0}", gpu.Id);
					}

					var disabledGpus = deviceConfig.GpuDevices.Where(g => g != null && !g.IsEnabled);

					parameters.Append(" -disabledGpus");
					foreach (var gpu in disabledGpus)
					{
						parameters.AppendFormat(" {0}", gpu.Id);
					}
				}

			}

			return parameters.ToString();
		}

		private static void SpawnProcess(string parameters, Action onComplete)
		{
			// No console window is created, and the working directory is the executable's own
			// folder.
			ProcessStartInfo start = new ProcessStartInfo(GetOfflineRendererExecutablePath(), parameters);
			start.CreateNoWindow = true;
			start.WorkingDirectory = Path.GetDirectoryName(GetOfflineRendererExecutablePath());

			Process p = new Process();
			p.StartInfo = start;

			// Exited is raised only when EnableRaisingEvents is set, and without a
			// SynchronizingObject it arrives on a thread-pool thread, so onComplete runs off the
			// calling thread.
			if(onComplete != null)
			{
				p.EnableRaisingEvents = true;
				p.Exited += (o, a) =>
				{
					onComplete();
				};
			}

			p.Start();
		}

		/// <summary>
		/// Both paths are made absolute and compared ignoring case, as Windows paths are.
		/// </summary>
		private static bool IsProcessAtPath(Process pr, string path)
		{
			try
			{
				return Path.GetFullPath(pr.MainModule.FileName)
						.Equals(Path.GetFullPath(path), StringComparison.OrdinalIgnoreCase);
			}
			catch (Win32Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// A process counts only if it has the renderer's name and its image is the executable
		/// beside this assembly.
		/// </summary>
		public static bool IsOfflineRendererRunning()
		{
			var processesByName = Process.GetProcessesByName(GetOfflineRendererExecutableName());
			// Reading MainModule of a process this one cannot access throws, and such a process is
			// treated as not matching.
			return processesByName.Any(pr => IsProcessAtPath(pr, GetOfflineRendererExecutablePath()));
		}

		/// <summary>
		/// Matches processes by the console executable's name, then keeps those whose full image
		/// path equals the console executable beside this assembly, ignoring case.
		/// </summary>
		public static bool IsOfflineRendererConsoleRunning()
		{
			var processesByName = Process.GetProcessesByName(GetOfflineRendererConsoleExecutableName());
			return processesByName.Any(pr => Path.GetFullPath(pr.MainModule.FileName)
						.Equals(Path.GetFullPath(GetOfflineRendererConsoleExecutablePath()),
						StringComparison.OrdinalIgnoreCase));
		}
	}

	public class RemoteThumbnailEventArgs : EventArgs
	{
		public Image ThumbnailData { get; set; }

	}

}
