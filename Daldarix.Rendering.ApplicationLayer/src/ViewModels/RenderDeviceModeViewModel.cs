/*
 * Presents the render-device choice for the current render engine. CPU settings are read and
 * written straight through to an IRenderDeviceConfiguration. GPU devices appear as
 * GpuDeviceViewModel wrappers, rebuilt whenever a different configuration is assigned.
 * RenderDeviceMode, IsGpuEnabled and AllowGpuRenderingMode are computed on each read from
 * RenderEngine, the CPU flag, hardware capabilities and the wrappers, and a change on any wrapper
 * re-raises the mode. The CPU setters do nothing while no configuration is assigned.
 */
namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Reflection;

    using Daldarix.Cloud.Common;
    using Daldarix.Common.Base.Diagnostics;
    using Daldarix.Common.DataModel.ViewModels;
    using Daldarix.Common.Interfaces;
    using Daldarix.Common.Interfaces.Framework;
    using Daldarix.Common.Interfaces.Raytrace;
    using Daldarix.Common.Interfaces.System;
    using Daldarix.Common.Base.Types;

    [Obfuscation(Exclude = true)]
    public class RenderDeviceModeViewModel : BaseViewModel
    {
        #region Fields

        private readonly HardwareCapabilities _hardwareCapabilities;
        private IRenderDeviceConfiguration _deviceConfiguration;
        private bool _useforOffline;
        bool forceUseForOffline;
        #endregion

        #region Initialization

        public RenderDeviceModeViewModel(ISystemInfo systemInfo)
        {
            // Hardware properties such as CudaExists all read from this one instance built from
            // systemInfo.
            _hardwareCapabilities = new HardwareCapabilities(systemInfo);
            GpuDevices = new CountableObservableCollection<GpuDeviceViewModel>();
            ProRenderGpuDevices = new CountableObservableCollection<GpuDeviceViewModel>();
        }

        #endregion

        #region Properties

        public IRenderDeviceConfiguration DeviceConfiguration
        {
            get { return _deviceConfiguration; }
            set
            {
                // Equal configurations are skipped so wrappers aren't rebuilt needlessly.
                // Assigning null keeps the previous wrappers, because UpdateGpus returns early,
                // yet every property is still re-raised.
                if (Equals(value, _deviceConfiguration)) return;
                _deviceConfiguration = value;
                UpdateGpus();
                RaiseAllPropertiesChanged();
            }
        }

        /// <summary>
        /// Setting this raises no notification, though AllowGpuRenderingMode, RenderDeviceMode and
        /// UseforOffline all read it.
        /// </summary>
        public RenderEngine RenderEngine { get; set; }

        public bool CudaExists => _hardwareCapabilities.CudaExists;

        public bool CudaHasDevices => _hardwareCapabilities.HasCudaDevices;

        public bool CudaDriverIsValid => _hardwareCapabilities.CudaDriverIsValid;

        public bool HasEnoughGpuRam => _hardwareCapabilities.HasEnoughGpuRam;


        /// <summary>
        /// Stellar needs the hardware check to pass; ProRender needs only at least one ProRender
        /// GPU wrapper.
        /// </summary>
        public bool AllowGpuRenderingMode
        {
            get
            {
                return (RenderEngine == RenderEngine.Stellar
                        && _hardwareCapabilities.AllowGpuRenderingMode)
                        || (RenderEngine == RenderEngine.ProRender && ProRenderGpuDevices.Count > 0);
            }
        }

        /// <summary>
        /// ProRender overrides everything else. Otherwise: CPU on with an enabled GPU gives Hybrid,
        /// CPU on with no enabled GPU gives CPU, and CPU off with an enabled GPU gives GPU. CPU off
        /// with no enabled GPU also falls through to CPU.
        /// </summary>
        public RenderDeviceMode RenderDeviceMode
        {
            get
            {
                if(RenderEngine == RenderEngine.ProRender)
                {
                    return RenderDeviceMode.ProRender;
                }
                if (IsCpuEnabled && IsGpuEnabled)
                {
                    return RenderDeviceMode.Hybrid;
                }
                else if( !IsGpuEnabled )
                {
                    return RenderDeviceMode.CPU;
                }
                else
                {
                    return RenderDeviceMode.GPU;
                }
            }
        }

        public bool IsGpuEnabled
        {
            // Looks only at GpuDevices, not ProRenderGpuDevices, and treats a null wrapper as
            // disabled.
            get { return AllowGpuRenderingMode && GpuDevices.Any(gpuDevice => gpuDevice?.IsEnabled ?? false); }
        }

        public bool IsCpuEnabled
        {
            get { return DeviceConfiguration?.IsCpuEnabled ?? false; }
            set
            {
                if (DeviceConfiguration == null) return;
                if (Equals(value, DeviceConfiguration.IsCpuEnabled)) return;
                DeviceConfiguration.IsCpuEnabled = value;
                RaiseThisPropertyChanged("IsCpuEnabled");
                RaisePropertyChanged("RenderDeviceMode");
            }
        }

        public float CpuLoad
        {
            get { return DeviceConfiguration?.CpuLoad ?? 0f; }
            set
            {
                if (DeviceConfiguration == null) return;
                if (Equals(value, DeviceConfiguration.CpuLoad)) return;
                DeviceConfiguration.CpuLoad = value;
                RaiseThisPropertyChanged("CpuLoad");
                RaisePropertyChanged("CpuLoadPercent");
            }
        }

        /// <summary>
        /// Scales CpuLoad against MaximumCpuLoad. With a maximum of 8, a load of 6 reads as 75, and
        /// writing 50 stores 4. Without a configuration both are 0, so the float division gives
        /// NaN, and writing is ignored because it goes through CpuLoad.
        /// </summary>
        public float CpuLoadPercent
        {
            get { return CpuLoad / MaximumCpuLoad * 100f; }
            set { CpuLoad = value / 100f * MaximumCpuLoad; }
        }

        public float MaximumCpuLoad
        {
            get { return DeviceConfiguration?.MaximumCpuLoad ?? 0f; }
            set
            {
                if (DeviceConfiguration == null) return;
                if (Equals(value, DeviceConfiguration.MaximumCpuLoad)) return;
                DeviceConfiguration.MaximumCpuLoad = value;
                RaiseThisPropertyChanged("MaximumCpuLoad");
                // The percentage depends on the maximum, so it is re-raised even though CpuLoad
                // itself is unchanged.
                RaisePropertyChanged("CpuLoadPercent");
            }
        }

        /// <summary>
        /// The setter stores only the user's choice. Reads also return true while
        /// ForceUseForOffline is set, so writing false has no visible effect until that clears.
        /// </summary>
        public bool UseforOffline
        {
            get { return _useforOffline || RenderEngine == RenderEngine.ProRender|| forceUseForOffline; }//Ignoring user setting in case of proRender
            set
            {
                if (Equals(value, _useforOffline)) return;
                _useforOffline = value;
                RaiseThisPropertyChanged("UseforOffline");
            }
        }

        public bool ForceUseForOffline
        {
            get { return forceUseForOffline; }
            set
            {
                if (forceUseForOffline == value) return;
                forceUseForOffline = value;
                RaiseThisPropertyChanged("ForceUseForOffline");
                // UseforOffline reads this flag, so its binding is refreshed too.
                RaisePropertyChanged("UseforOffline");
            }
        }

        public ObservableCollection<GpuDeviceViewModel> GpuDevices { get; }

        public ObservableCollection<GpuDeviceViewModel> ProRenderGpuDevices { get; }

        #endregion

        #region Operations

        /// <summary>
        /// Unhooks the old wrappers before clearing so discarded ones stop re-raising the mode
        /// here. A configured device that is not a GpuDevice yields a wrapper whose GpuDevice is
        /// null. The ProRender list is then rebuilt the same way.
        /// </summary>
        private void UpdateGpus()
        {
            if (DeviceConfiguration == null)
            {
                return;
            }

            foreach (var gpuDevice in GpuDevices)
            {
                if (gpuDevice != null)
                    gpuDevice.PropertyChanged -= RenderDeviceViewModel_PropertyChanged;
            }

            GpuDevices.Clear();

            foreach (var gpuDevice in DeviceConfiguration.GpuDevices)
            {
                var item = new GpuDeviceViewModel{GpuDevice = gpuDevice as GpuDevice};
                GpuDevices.Add(item);
                item.PropertyChanged +=RenderDeviceViewModel_PropertyChanged;
            }
            UpdateProRenderGpus();
        }

        private void UpdateProRenderGpus()
        {
            if (DeviceConfiguration == null)
            {
                return;
            }

            foreach (var gpuDevice in ProRenderGpuDevices)
            {
                if (gpuDevice != null)
                    gpuDevice.PropertyChanged -= RenderDeviceViewModel_PropertyChanged;
            }

            ProRenderGpuDevices.Clear();

            foreach (var gpuDevice in DeviceConfiguration.ProRenderGpuDevices)
            {
                var item = new GpuDeviceViewModel { GpuDevice = gpuDevice as GpuDevice };
                ProRenderGpuDevices.Add(item);
                item.PropertyChanged += RenderDeviceViewModel_PropertyChanged;
            }
        }

        /// <summary>
        /// Fires for any property of any wrapper in either list; the sender and property name are
        /// not checked.
        /// </summary>
        private void RenderDeviceViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged("RenderDeviceMode");
            RaisePropertyChanged("IsGpuEnabled");
        }
        #endregion
    }
}
