/*
 * Holds the CPU and GPU choices for rendering and copies them between this object, user settings
 * and a renderer API. User settings are read and written partly by reflection, using property
 * names that the renderer's details supply, so each renderer can keep its own settings properties.
 * GPU devices are stored in the concrete GpuImpl list, which is what XML serialization sees; the
 * interface-typed lists are ignored by it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.Base;
using Daldarix.Common.Base.ExtensionMethods;
using Daldarix.Common.Base.Types;
using IGpuDevice = Daldarix.Common.Interfaces.Raytrace.IGpuDevice;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.System;
using System.Xml.Serialization;

namespace Daldarix.Cloud.Common
{
    [Serializable]
    public class RenderDeviceConfiguration : IRenderDeviceConfiguration, ICloneable
    {
        /// <summary>
        /// Defaults are CPU enabled, load 0, maximum load 1 and empty GPU lists.
        /// </summary>
        public RenderDeviceConfiguration()
        {
            IsCpuEnabled = true;
            CpuLoad = 0;
            MaximumCpuLoad = 1;
            GpuDevices = new List<IGpuDevice>();
            ProRenderGpuDevices = new List<IGpuDevice>();
        }
        public bool IsCpuEnabled { get; set; }
        public float CpuLoad { get; set; }
        public float MaximumCpuLoad { get; set; }
        [XmlIgnore]
        public List<IGpuDevice> GpuDevices
        {
            // Each read returns a fresh copy of GpuImpl, so adding to the returned list does not
            // change the configuration; assign the property instead. A null assignment is ignored
            // and keeps the current devices.
            get { return new List<IGpuDevice>(GpuImpl); }
            set
            {
                if (value == null) return;
                GpuImpl = value.ImplSetter();
            }
        }
        public List<GpuDevice> GpuImpl { get; set; }

        [XmlIgnore]
        public List<IGpuDevice> ProRenderGpuDevices { get; set; }

        /// <summary>
        /// True when at least one non-null device is enabled; an empty list gives false.
        /// </summary>
        private static bool IsGpuEnabled(List<IGpuDevice> gpus)
        {
            return gpus.Any(gpu => gpu != null && gpu.IsEnabled);
        }

        public bool IsGpuEnabled()
        {
            return IsGpuEnabled(GpuDevices);
        }

        public override bool Equals(object value)
        {
            if (value == null) return false;
            if (ReferenceEquals(this, value)) return true;
            if (value.GetType() != GetType()) return false;
            return IsEqual((RenderDeviceConfiguration)value);
        }
        public override int GetHashCode()
        {
            // Uses only the GPU count, not the devices themselves, which keeps it consistent with
            // IsEqual, since equal sequences always have equal counts. ProRenderGpuDevices takes
            // no part in equality or hashing.
            return (((unchecked(13 * 7) + (IsCpuEnabled.GetHashCode())) * 7 + CpuLoad.GetHashCode()) * 7 + MaximumCpuLoad.GetHashCode()) * 7 + GpuDevices.Count.GetHashCode();
        }
        /// <summary>
        /// SequenceEqual makes GPU order matter, and device equality is whatever the device type
        /// defines.
        /// </summary>
        private bool IsEqual(RenderDeviceConfiguration config)
        {
            return
                Equals(IsCpuEnabled, config.IsCpuEnabled) &&
                Equals(CpuLoad, config.CpuLoad) &&
                Equals(MaximumCpuLoad, config.MaximumCpuLoad) &&
                GpuDevices.SequenceEqual(config.GpuDevices);
        }
        
        public object Clone()
        {
            // MemberwiseClone shares both lists with the original, so each is then replaced with a
            // deep copy to keep the clone's devices separate.
            var clonedConfig = (RenderDeviceConfiguration) MemberwiseClone();
            clonedConfig.GpuDevices = GpuDevices.DeepClone();
            clonedConfig.ProRenderGpuDevices = ProRenderGpuDevices.DeepClone();
            return clonedConfig;
        }

        public static void CopyToUserSettings(IRenderDeviceConfiguration config, IUserSettings userSettings, IRendererApi renderer)
        {
            if (config == null || userSettings == null) return;
            userSettings.MaximumCpuLoad = config.MaximumCpuLoad;
            // If the settings type lacks a property with the given name, GetProperty returns null
            // and that write is skipped.
            userSettings.GetType().GetProperty(renderer.Details.UserSettingsIsCpuEnabledPropertyName)?.SetValue(userSettings, config.IsCpuEnabled);
            userSettings.GetType().GetProperty(renderer.Details.UserSettingsCpuLoadPropertyName)?.SetValue(userSettings, config.CpuLoad);
            userSettings.GetType().GetProperty(renderer.Details.UserSettingsGpuDevicesPropertyName)?.SetValue(userSettings, config.GpuDevices.ToStringCollection());
            userSettings.ProRenderGpuDevices = config.ProRenderGpuDevices.ToStringCollection();
        }
        
        public static IRenderDeviceConfiguration CopyFromUserSettings(IUserSettings userSettings, IRendererApi renderer)
        {
            var config = new RenderDeviceConfiguration();
            if (userSettings == null) return config;
            config.MaximumCpuLoad = userSettings.MaximumCpuLoad;
            // Missing properties fall back to CPU enabled and load 0, matching the constructor's
            // defaults.
            config.IsCpuEnabled = (bool?)userSettings.GetType().GetProperty(renderer.Details.UserSettingsIsCpuEnabledPropertyName)?.GetValue(userSettings) ?? true;
            config.CpuLoad = (float?)userSettings.GetType().GetProperty(renderer.Details.UserSettingsCpuLoadPropertyName)?.GetValue(userSettings) ?? 0;
            // If the conversion yields null, the setter ignores it and the constructor's empty
            // list stays.
            config.GpuDevices = ((System.Collections.Specialized.StringCollection)userSettings.GetType().GetProperty(renderer.Details.UserSettingsGpuDevicesPropertyName)?.GetValue(userSettings)).FromStringCollection();
            config.ProRenderGpuDevices = userSettings.ProRenderGpuDevices.FromStringCollection();
            return config;
        }
        
        public static void CopyToRendererApi(IRenderDeviceConfiguration config, IRendererApi rendererApi)
        {
            if (config == null || rendererApi == null) return;

            rendererApi.SetGpus(config.GpuDevices);

            rendererApi.SetCpuLoad(config.CpuLoad);
            // The CPU is switched on when no GPU is enabled: IsCpuEnabled false with no enabled
            // GPUs still calls EnableCpu(true).
            rendererApi.EnableCpu(!GpuDeviceExtensions.EnabledGpus(config.GpuDevices).Any() || config.IsCpuEnabled);
        }
        
        /// <summary>
        /// Starts from the user settings, then takes the CPU load, the CPU flag and the GPU devices
        /// from the renderer. It also takes the processor count, stored as MaximumCpuLoad.
        /// ProRenderGpuDevices keeps the user-settings value.
        /// </summary>
        public static IRenderDeviceConfiguration CopyFromRendererApi(IRendererApi rendererApi, IUserSettings userSettings)
        {
            IRenderDeviceConfiguration config = CopyFromUserSettings(userSettings, rendererApi);
            if (rendererApi == null) return config;
            config.CpuLoad = rendererApi.GetCpuLoad();
            config.IsCpuEnabled = rendererApi.IsCpuEnabled();
            config.MaximumCpuLoad = rendererApi.GetCpuProcessorCount();
            config.GpuDevices = rendererApi.GetGpus().DeepClone();
            return config;
        }
    }

}
