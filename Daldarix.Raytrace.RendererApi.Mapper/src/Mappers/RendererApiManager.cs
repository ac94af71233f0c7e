/*
 * Chooses, creates and starts the ray-trace engine the application renders with, either a Stellar
 * engine or a ProRender hybrid engine. Two flags decide which engine is used. The RendererApi
 * property resolves that choice lazily on first read and caches it, and changing a flag shuts the
 * cached engine down so the next read chooses again. Both engine instances are created on first
 * access and kept in fields that RendererApi, AllRendererApis, shutdown and disposal share.
 * InitializeRenderer builds a Configuration from device settings, proxy and command-line options,
 * starts the engine, adds MDL shader folders, loads shaders and raises RendererInitialized. The
 * settings-based overload can also start Stellar as a helper and write changed device settings
 * back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using Daldarix.Cloud.Common;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.TypeConverters;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Image;
using Daldarix.Common.Interfaces.IO;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.UI;
using Daldarix.LocalizationResources.RenderingResources;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;
using Daldarix.Raytrace.Stellar.Adapter.Api;
using Daldarix.LorbeTra.Drawing.Interfaces;
using LANLETRA.ProRender.Adapter;

namespace Daldarix.Raytrace.RendererApi.Mapper.Mappers
{
    using Environment = System.Environment;

    public class RendererApiManager : IRendererApiManager, IRendererApiProvider, IDisposable
    {
        private readonly Daldarix.Common.Interfaces.System.IUserSettings userSettings;
        private readonly Daldarix.Common.Interfaces.UI.INotifications notifications;
        private readonly Daldarix.Common.Interfaces.IO.ICommandLine commandLine;
        private readonly Daldarix.Common.Base.Diagnostics.ISystemInfo systemInfo;
        private readonly IDeviceManager _deviceManager;
        /// <summary>
        /// The engine chosen from the flags, or an injected one; null until the next RendererApi
        /// read after ShutdownRenderer clears it.
        /// </summary>
        private IRendererApi _rendererApi;
        /// <summary>
        /// Backs AllRendererApis and holds the engine instances that existed when it was first
        /// read; shutdown clears it so it is rebuilt with fresh instances.
        /// </summary>
        private List<IRendererApi> _rendererApiList;
        /// <summary>
        /// Engine caches created on first access through RprVizApi and StellarVizApi; shutdown sets
        /// the disposed one back to null so a later access builds a new instance.
        /// </summary>
        private IRendererApi _rprApi;
        private StellarVizApi _stellarVizApi;
        /// <summary>
        /// Both flags start false, which makes RendererApi choose Stellar.
        /// </summary>
        private bool _enableProRender;
        private bool _enableStellar;

        public RendererApiManager(
            INotifications notifications,
            IUserSettings userSettings,
            ICommandLine commandLine,
            ISystemInfo systemInfo,
            IDeviceManager deviceManager)
        {
            this.notifications = notifications;
            this.userSettings = userSettings;
            this.commandLine = commandLine;
            this.systemInfo = systemInfo;
            this._deviceManager = deviceManager;
        }

        #region IRendererApiManager

        public bool IsInitialized
        {
            // Reading RendererApi here selects and constructs an engine if none is cached yet.
            get { return this.RendererApi.IsInitialized; }
        }

        public bool EnableStellar
        {
            get
            {
                return _enableStellar;
            }
            set
            {
                // Changing the flag shuts the current engine down so the next access selects the
                // new one.
                if (_enableStellar != value)
                {
                    _enableStellar = value;
                    ShutdownRenderer();
                }
            }
        }

        public bool EnableProRender
        {
            get
            {
                return _enableProRender;
            }

            set
            {
                // While EnableStellar is also true, turning this on leaves the selection at
                // Stellar but still shuts down the current engine.
                if (_enableProRender != value)
                {
                    _enableProRender = value;
                    ShutdownRenderer();
                }
            }
        }

        public IRendererApi RendererApi
        {
            get
            {
                // Chosen lazily; Stellar wins over ProRender when both flags are set, and is the
                // fallback when neither is. The HDR pixel converter is switched to match the
                // chosen engine's output layout.
                if (_rendererApi == null)
                {
                    if(EnableStellar)
                    {
                        _rendererApi = StellarVizApi;
                        // The converter is assigned through its type name, so this choice is
                        // shared static state for every caller of ConvertHDRPixelData, not only
                        // this manager.
                        PixelDataConverter.ConvertHDRPixelData = PixelDataConverter.ARGB16FToRGBA32F;
                    }
                    else if (EnableProRender)
                    {
                        _rendererApi = RprVizApi;
                        PixelDataConverter.ConvertHDRPixelData = PixelDataConverter.ARGB16FToRGB32F;
                    }
                    else
                    {
                        _rendererApi = StellarVizApi;
                        PixelDataConverter.ConvertHDRPixelData = PixelDataConverter.ARGB16FToRGBA32F;
                    }
                }

                return _rendererApi;
            }

            set
            {
                // Any engine can be assigned here; it is not checked against the flags and stays
                // until ShutdownRenderer or another assignment replaces it.
                _rendererApi = value;
            }
        }

        public IEnumerable<IRendererApi> AllRendererApis
        {
            get
            {
                // Reading this constructs both engines if they do not exist yet.
                return _rendererApiList ?? (_rendererApiList = new List<IRendererApi>
                              {
                                  StellarVizApi, RprVizApi
                              });
            }
        }

        public IStellarApi StellarVizApi
        {
            get
            {
                return _stellarVizApi ?? (_stellarVizApi = new StellarVizApi(systemInfo, userSettings, _deviceManager));
            }
        }

        public IRendererApi RprVizApi
        {
            get
            {
                return _rprApi ?? (_rprApi = RprApi.HybridPro(_deviceManager, systemInfo));
            }
        }
        #endregion

        public event EventHandler RendererInitialized;

        public void InvokeRendererInitialized()
        {
            if (RendererInitialized != null)
            {
                // Handlers run synchronously, before InitializeRenderer returns.
                RendererInitialized(this, EventArgs.Empty);
            }
        }

        public void InitializeRenderer(IRenderDeviceConfiguration deviceConfig, bool allowAdminWebsite, bool gpuDetectionEnabled, IStellarApi stellarForMdl = null)
        {
            // A Stellar instance passed in takes precedence over the selected engine, so it can be
            // started alongside it for MDL support.
            var api = (IRendererApi)stellarForMdl ?? RendererApi;

            // Only RendererApiException is caught. After that failure the user sees an error
            // notification, and the code still loads shaders and raises RendererInitialized.
            try
            {
                if (api != null)
	            {
                    api.Initialize();
	            }
               
                // ShadersPath is the msl_shaders folder beside the executing assembly, with a
                // trailing separator. The CPU and GPU values come from deviceConfig and may be
                // overridden below.
                var config = new Configuration
                                {
                                    ShadersPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "msl_shaders") + Path.DirectorySeparatorChar,
                                    
                                    CpuLoad = deviceConfig.CpuLoad,
                                    CpuEnabled = deviceConfig.IsCpuEnabled,
                                    GpuDetectionEnabled = gpuDetectionEnabled,
                                    GpuDevices = deviceConfig.GpuDevices
                                };

                // Proxy settings are filled only when the system proxy is a WebProxy with an
                // address. The username and password come from the process's default network
                // credentials.
                var proxy = WebRequest.GetSystemWebProxy() as WebProxy;

                if (proxy != null && proxy.Address != null)
                {
                    config.ProxyServer = proxy.Address.ToString();
                    var cred = CredentialCache.DefaultNetworkCredentials;
                    config.ProxyUsername = cred.UserName;
                    config.ProxyPassword = cred.Password;
                }

                // A bare "nogpu" switch with no values turns GPU use off; the option with values
                // is ignored here.
                var noGpu = commandLine.GetOption("nogpu");
                if (noGpu != null && noGpu.Count == 0)
                {
                    config.GpuDevices = null;
                    config.GpuDetectionEnabled = false;
                }

                // This check runs after the command line, so an engine that supports neither GPU
                // mode runs CPU-only whatever nogpu says.
                if (!api.SupportsGpuAccurate() && !api.SupportsGpuFast())
                {
                    config.GpuDevices = null;
                    config.GpuDetectionEnabled = false;
                }

                var rendererOpts = commandLine.GetOption("iray_render_context_options");
                if (rendererOpts != null && rendererOpts.Count > 0)
                {
                    var opts = new Dictionary<string, object>();
                    // Options come as name/value pairs; a trailing name without a value is
                    // skipped. Values become int, else double, else stay strings. A repeated name
                    // throws from Dictionary.Add.
                    for (int i = 0; i < rendererOpts.Count - 1; i += 2)
                    {
                        // For example, the arguments threads 4 scale 1.5 mode fast give threads=4
                        // as int, scale=1.5 as double and mode="fast" as string. Double parsing
                        // follows the current culture.
                        object value = rendererOpts[i + 1];
                        int intVal;
                        if (int.TryParse(rendererOpts[i + 1], out intVal))
                        {
                            value = intVal;
                        }
                        else
                        {
                            double dblVal;
                            if (double.TryParse(rendererOpts[i + 1], out dblVal))
                            {
                                value = dblVal;
                            }
                        }
                        
                        opts.Add(rendererOpts[i], value);
                    }

                    config.RendererOptions = opts;
                }

                // Configure runs after the engine's Initialize and before Start.
                api.Configure(config);

                api.Start(true);
                // Directory.Exists returns false for null, so an unset variable is skipped. The
                // user path is added before the system path.
                var mdlUserPath = System.Environment.GetEnvironmentVariable("MDL_USER_PATH");
                if (System.IO.Directory.Exists(mdlUserPath))
                    api.AddShaderPath(mdlUserPath);

                var mdlSystemPath = System.Environment.GetEnvironmentVariable("MDL_SYSTEM_PATH");
                if(System.IO.Directory.Exists(mdlSystemPath))
                    api.AddShaderPath(mdlSystemPath);

            }
            catch (RendererApiException)
            {
                // engineName stays null for any other engine type, which leaves the placeholder in
                // the message empty.
                string engineName = null;
                var converter = new EnumLocalizedValueConverter();
                if (api is IStellarApi)
                {
                    engineName = converter.Convert(RenderEngine.Stellar);
                }
                else if (api is IRprApi)
                {
                    engineName = converter.Convert(RenderEngine.ProRender);
                }

                var message = string.Format(RenderingOptionsResource.RendererApiManager_Initialization_Error_Format, engineName);
                notifications.Show(message, NotificationButtons.OK, NotificationTypes.GenericError);
            }

            // Shaders are loaded with the entry assembly's folder as working directory; the
            // previous directory is restored afterwards.
            var currentDirectory = Directory.GetCurrentDirectory();

            // Without an entry assembly, the directory name is null and falls back to the current
            // one, so nothing changes.
            Environment.CurrentDirectory = Path.GetDirectoryName(Assembly.GetEntryAssembly()?.Location) ?? currentDirectory;

            if (api != null)
            {
                api.LoadShaders();
            }

            Directory.SetCurrentDirectory(currentDirectory);

            // This is raised on every call, so the helper Stellar start in the other overload
            // raises it a second time.
            InvokeRendererInitialized();
        }

        public void InitializeRenderer(bool allowAdminWebsite)
        {
            // The configuration read from user settings for the selected engine is reused
            // unchanged for the helper start.
            IRenderDeviceConfiguration deviceConfig = RenderDeviceConfiguration.CopyFromUserSettings(userSettings, RendererApi);
            // The first start uses the engine chosen by the flags, with GPU detection enabled.
            this.InitializeRenderer(deviceConfig, allowAdminWebsite, true);
            // Engines lacking distillation, MDL or AxF support also get Stellar started as a
            // helper.
            if(!RendererApi.Details.SupportsDistillation || !RendererApi.Details.MaterialsSupportMDL || !RendererApi.Details.MaterialsSupportAxF)
            {
                this.InitializeRenderer(deviceConfig, allowAdminWebsite, true, StellarVizApi);
            }
            // This is read back from the selected engine after both starts and compared with the
            // original by Equals.
            IRenderDeviceConfiguration newDeviceConfig = RenderDeviceConfiguration.CopyFromRendererApi(RendererApi, userSettings);
            // Settings are written back only when the engine changed the device configuration
            // during start-up.
            if(!Equals(deviceConfig, newDeviceConfig))
            {
                RenderDeviceConfiguration.CopyToUserSettings(newDeviceConfig, userSettings, RendererApi);
            }
        }

        public void ShutdownRenderer(bool dispose = true)
        {   
                // & binds tighter than &&, so the test is IsInitialized && (RendererApi != null &
                // dispose). With dispose false nothing is disposed; only the selection is cleared,
                // and the cached instance is reused later.
                if (IsInitialized && RendererApi != null & dispose)
                {
                    ((IDisposable)RendererApi).Dispose();
                    // Only the cache field that held the disposed engine is cleared; the other
                    // engine instance is kept for reuse.
                    if (ReferenceEquals(_rendererApi, _stellarVizApi))
                        _stellarVizApi = null;
                    if (ReferenceEquals(_rendererApi, _rprApi))
                        _rprApi = null;
                    // The list may still reference the disposed instance, so it is dropped and
                    // rebuilt on the next read.
                    _rendererApiList = null;
                }


            // Clearing the field lets the next RendererApi read pick an engine again from the
            // current flags.
            this.RendererApi = null;
        }

        #region IDisposable Members

        private bool _disposedValue;

        /// <summary>
        /// Both engines are disposed whether or not they were ever selected, and only once.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    ((IDisposable)_rprApi)?.Dispose();

                    // _stellarVizApi is typed as the concrete class and disposed directly, while
                    // _rprApi needs the cast because its field is IRendererApi.
                    _stellarVizApi?.Dispose();
                }
            }

            // This is set even when disposing is false, so a later Dispose(true) disposes nothing.
            _disposedValue = true;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
