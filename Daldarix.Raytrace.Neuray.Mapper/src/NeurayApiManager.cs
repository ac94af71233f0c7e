using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using LANLETRA.ProRender.Visualize.Api;
using Daldarix.Cloud.Common;
using Daldarix.Common.Interfaces.IO;
using Daldarix.Common.Interfaces.Neuray;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Common.Interfaces.Plugins;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.UI;
using Daldarix.Common.PlugIns;
using Daldarix.LocalizationResources.RenderingResources;
using Daldarix.Raytrace.Neuray.Adapter;
using Daldarix.Raytrace.Neuray.Mapper.Interfaces;

namespace Daldarix.Raytrace.Neuray.Mapper
{
    /// <summary>
    /// Picks and owns one render engine (Stellar, ProRender or Iray) and starts it with device,
    /// proxy, log and command-line settings.
    /// </summary>
    public class NeurayApiManager : INeurayApiManager, INeurayProvider
	{
		private readonly IUserSettings userSettings;
		private readonly IDeveloperSettings developerSettings;
		private readonly INotifications notifications;
		private readonly IPluginPathProvider pluginPathProvider;
		private readonly ICommandLine commandLine;

		private INeurayApi _neurayApi;
		private RprVizApi _rprVizApi;
		private NeurayApi _irayApi;
		private bool _enableProRender;

		public event EventHandler NeurayInitialized;

		public NeurayApiManager(IDeveloperSettings developerSettings, INotifications notifications, IUserSettings userSettings,
			IPluginPathProvider pluginPathProvider, ICommandLine commandLine)
		{
			this.developerSettings = developerSettings;
			this.userSettings = userSettings;
			this.notifications = notifications;
			this.pluginPathProvider = pluginPathProvider;
			this.commandLine = commandLine;
		}

        
		/// <summary>
		/// Indicates if the render engine was initialized.
		/// </summary>
		public bool IsInitialized { get; private set; }

		/// <summary>
		/// Indicates if the stellar render engine should be used.
		/// </summary>
		public bool EnableStellar { get; set; }

		/// <summary>
		/// Indicates if the LANLETRA ProRender engine should be used.
		/// </summary>
		public bool EnableProRender
		{
			get => _enableProRender;

			set
			{
				_enableProRender = value;
				
				// IsInitialized follows whether an instance of the newly selected engine already
				// exists; switching engines does not create or start one.
				IsInitialized = (_enableProRender && _rprVizApi != null) || (!_enableProRender && _irayApi != null);
			}		
		}

		/// <summary>
		/// Gets the Api to communicate with the render engine.
		/// </summary>
		public INeurayApi Neuray
		{
			get
			{
				// The engine is picked on first access and cached, so changing EnableStellar or
				// EnableProRender later has no effect until Neuray is set to null.
				if (_neurayApi == null)
				{
					if (EnableStellar)
					{
						_neurayApi = PlugInStore.GetFirst<IStellarApi>();
					}
					else if (EnableProRender)
					{
						_neurayApi = RprVizApi;
					}
					else
					{
						_neurayApi = IRayApi;
					}
				}
				return _neurayApi;
			}
			set => _neurayApi = value;
		}

		/// <summary>
		/// Gets the Api to communicate with LANLETRA ProRender.
		/// </summary>		
		private INeurayApi RprVizApi
		{
			get
			{
				if (_rprVizApi == null)
				{
					_rprVizApi = new RprVizApi();
					// A freshly created instance has not been started yet, so the initialized flag
					// is cleared.
					IsInitialized = false;
				}
				return _rprVizApi;
			}
		}

		/// <summary>
		/// Gets the Api to communicate with NVIDIA Iray.
		/// </summary>
		public INeurayApi IRayApi
		{
			get
			{
				if (_irayApi == null)
				{
					_irayApi = new NeurayApi();
					IsInitialized = false;
				}
				return _irayApi;
			}
		}

		public void InvokeNeurayInitialized()
		{
			NeurayInitialized?.Invoke(this, EventArgs.Empty);
		}

		private void ReleaseCachedApi(INeurayApi api)
		{
			if (ReferenceEquals(api, _irayApi))
			{
				_irayApi = null;
			}
			if (ReferenceEquals(api, _rprVizApi))
			{
				_rprVizApi = null;
			}
		}


        /// <summary>
        /// For the unit testing project. this just startsup the iray without any of the stellar/settings checks
        /// </summary>
        public void Initialize(string renderName)
		{
			// Any existing engine is disposed first so that only one instance is alive at a time.
			if (_neurayApi != null)
			{
				_neurayApi.Dispose();
				ReleaseCachedApi(_neurayApi);
				this.Neuray = null;
			}

			if (renderName == "stellar")
			{
				INeurayApi stellarApi = PlugInStore.GetFirst<IStellarApi>();
				this.Neuray = stellarApi ?? new NeurayApi();
			}
			else
			{
				this.Neuray = new NeurayApi();
			}

			InitializeNeuray(false);
		}

		private static List<Common.Interfaces.Raytrace.IGpuDevice> GetGpuDevicesFromDeviceConfiguration(INeurayDeviceConfiguration config, bool enableProRender)
		{
			var list = new List<Common.Interfaces.Raytrace.IGpuDevice>();

			if (config != null)
			{
				var gpuDevices = enableProRender ? config.ProRenderGpuDevices : config.GpuDevices;
				foreach (var neurayGpuDevice in gpuDevices)
				{
					if (neurayGpuDevice != null)
					{
						list.Add(new Cloud.Common.GpuDevice {IsEnabled = neurayGpuDevice.IsEnabled, Id = neurayGpuDevice.Id});
					}
				}
			}

			return list;
		}

		/// <summary>
		/// Starts the neuray rendering context.
		/// </summary>
		public void InitializeNeuray(INeurayDeviceConfiguration deviceConfig, bool allowAdminWebsite, bool gpuDetectionEnabled, INeurayApi irayForMdl = null)
		{
			// The -noiray and -noneuray switches, or a missing device config, skip startup
			// entirely; no event is raised and IsInitialized is left unchanged.
			if (Environment.GetCommandLineArgs().Contains("-noiray") || Environment.GetCommandLineArgs().Contains("-noneuray") || deviceConfig == null)
			{
				return;
			}

			// When irayForMdl is given, that instance is configured instead of the selected
			// engine, so Iray can run alongside ProRender for MDL handling.
			var neurayApi = irayForMdl ?? this.Neuray;
			try
			{
				neurayApi?.InitializeNeuray();

				var configuration = new Configuration
				{
					EnableAdminWebsite = developerSettings.IsDeveloper & allowAdminWebsite,
					LogFilename = developerSettings.NeurayLogFile,
					ShadersPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
						"msl_shaders") + Path.DirectorySeparatorChar,

					CpuLoad = deviceConfig.CpuLoad,
					CpuEnabled = deviceConfig.IsCpuEnabled,

					GpuDetectionEnabled = gpuDetectionEnabled,
					GpuDevices = GetGpuDevicesFromDeviceConfiguration(deviceConfig, EnableProRender)                   
				};
               
				var proxy = WebRequest.GetSystemWebProxy() as WebProxy;
				if (proxy != null && proxy.Address != null)
				{
					// The system proxy and the current user's default credentials are passed to
					// the engine.
					configuration.ProxyServer = proxy.Address.ToString();
					var proxyCredentials = CredentialCache.DefaultNetworkCredentials;
					configuration.ProxyUsername = proxyCredentials.UserName;
					configuration.ProxyPassword = proxyCredentials.Password;
				}

				var logFile = commandLine.GetOption("iray_log");
				if (logFile != null && logFile.Count > 0)
				{
					configuration.LogFilename = logFile[0];
				}

				var adminPort = commandLine.GetOption("iray_admin_port");
				if (adminPort != null && adminPort.Count > 0)
				{
					configuration.EnableAdminWebsite = true;
					// A non-numeric port makes Int32.Parse throw a FormatException, which the
					// NeurayApiException handler does not catch.
					configuration.AdminWebsitePort = Int32.Parse(adminPort[0]);
				}

				var rendererOptions = commandLine.GetOption("iray_render_context_options");
				if (rendererOptions != null && rendererOptions.Count > 0)
				{
					var rendererOptionsDictionary = new Dictionary<string, object>();

					// For each valid key-value pair:
					for (int optionPairIndex = 0; optionPairIndex < rendererOptions.Count - 1; optionPairIndex += 2)
					{
						object value = rendererOptions[optionPairIndex + 1];

						// If the value can be parsed into an int, pass it as an int value in the Dictionary
						int intValue;
						if (int.TryParse(rendererOptions[optionPairIndex + 1], out intValue))
						{
							value = intValue;
						}
						else
						{
							// If the value can be parsed into a double, pass it as a double value in the Dictionary
							double doubleValue;
							if (double.TryParse(rendererOptions[optionPairIndex + 1], out doubleValue))
							{
								value = doubleValue;
							}
						}

						rendererOptionsDictionary.Add(rendererOptions[optionPairIndex], value);
					}

					configuration.RendererOptions = rendererOptionsDictionary;
				}

				neurayApi.Configure(configuration);

				neurayApi.Start(true);

			}
			catch (NeurayApiException)
			{
				// A NeurayApiException is shown as a missing-licence notice, and the code after it
				// still runs and marks the manager as initialized.
				notifications.Show(RenderingOptionsResource.OROC_No_license_available,
					NotificationButtons.Ok, NotificationTypes.GenericError);
			}

			// When neuray configuration loads the materials paths, relative paths in MDL files are resolved relative to the current working directory.
			// Here we set the current working directory to the MDL directory to resolve path references in mdl files.
			var workingDirectory = Directory.GetCurrentDirectory();
			// The working directory is changed temporarily and restored below; an exception from
			// LoadShaders would leave it changed.
			Environment.CurrentDirectory = Path.GetDirectoryName(Assembly.GetEntryAssembly()?.Location) ?? workingDirectory;

			neurayApi?.LoadShaders();

			Directory.SetCurrentDirectory(workingDirectory);

			IsInitialized = true;

			InvokeNeurayInitialized();
		}


		/// <summary>
		/// Starts the neuray rendering context.
		/// </summary>
		public void InitializeNeuray(bool allowAdminWebsite)
        {
            // get the device config that we got from the render settings dialog (need to do this first to check the iray is initialized)
            var deviceConfig = NeurayDeviceConfiguration.CopyFromUserSettings(this.userSettings);

            this.InitializeNeuray(deviceConfig, allowAdminWebsite, true);

            if (EnableProRender)
            {
                // With ProRender selected, Iray is also started, passing the same device config.
                this.InitializeNeuray(deviceConfig, allowAdminWebsite, true, this.IRayApi);
            }

            // add msl paths if they exist
            var mdlUserPath = Environment.GetEnvironmentVariable("MDL_USER_PATH");
            if (Directory.Exists(mdlUserPath))
            {
                IRayApi?.AddShaderPath(mdlUserPath);
            }

            var mdlSystemPath = Environment.GetEnvironmentVariable("MDL_SYSTEM_PATH");
            if (Directory.Exists(mdlSystemPath))
            {
                IRayApi?.AddShaderPath(mdlSystemPath);
            }

			// get the device config that iray is using (after initialization)
			var deviceConfigFromNeuray = NeurayDeviceConfiguration.CopyFromNeuray(this.Neuray, this.userSettings);

			// If the engine ended up with a different device setup from the one requested, the one
			// it actually uses is written back to the user settings.
			if (!Equals(deviceConfig, deviceConfigFromNeuray))
			{
				NeurayDeviceConfiguration.CopyToUserSettings(deviceConfigFromNeuray, this.userSettings);
			}
		}

		/// <summary>
		/// Shutsdown the neuray rendering context.
		/// </summary>
		public void ShutdownNeuray(bool dispose = true)
		{
			if (!IsInitialized)
			{
				return;
			}

			IsInitialized = false;

			// With dispose false the engine is released without disposing it; either way Neuray is
			// cleared, so the next access creates a new instance.
			if (Neuray != null & dispose)
			{
				Neuray.Dispose();
				ReleaseCachedApi(Neuray);
			}

			Neuray = null;
		}
	}
}
