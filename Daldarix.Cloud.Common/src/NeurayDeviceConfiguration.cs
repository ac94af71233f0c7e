namespace Daldarix.Cloud.Common
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Daldarix.Common.Interfaces.Neuray;
    using Daldarix.Common.Interfaces.Raytrace;
    using Daldarix.Common.Interfaces.System;

    /// <summary>
    /// The devices a renderer behind <see cref="INeurayApi"/> renders on: the CPU, its load, and the GPUs
    /// of Iray and of ProRender. A new configuration has the CPU enabled at load 0, a maximum load of 1
    /// and no GPUs.
    /// </summary>
    [Serializable]
    public class NeurayDeviceConfiguration : INeurayDeviceConfiguration
    {
        public NeurayDeviceConfiguration()
        {
            IsCpuEnabled = true;
            CpuLoad = 0;
            MaximumCpuLoad = 1;
            GpuDevices = new List<INeurayGpuDevice>();
            ProRenderGpuDevices = new List<INeurayGpuDevice>();
        }

        public bool IsCpuEnabled { get; set; }
        public float CpuLoad { get; set; }
        public float MaximumCpuLoad { get; set; }
        public List<INeurayGpuDevice> GpuDevices { get; set; }
        public List<INeurayGpuDevice> ProRenderGpuDevices { get; set; }

        public override bool Equals(object value)
        {
            var config = value as NeurayDeviceConfiguration;
            return config != null &&
                   IsCpuEnabled == config.IsCpuEnabled &&
                   CpuLoad == config.CpuLoad &&
                   MaximumCpuLoad == config.MaximumCpuLoad &&
                   GpuDevices.SequenceEqual(config.GpuDevices) &&
                   ProRenderGpuDevices.SequenceEqual(config.ProRenderGpuDevices);
        }

        public override int GetHashCode()
        {
            return ((IsCpuEnabled.GetHashCode() * 7 + CpuLoad.GetHashCode()) * 7 + GpuDevices.Count) * 7 + ProRenderGpuDevices.Count;
        }

        public object Clone()
        {
            var clone = (NeurayDeviceConfiguration)MemberwiseClone();
            clone.GpuDevices = GpuDevices.Select(d => (INeurayGpuDevice)d.Clone()).ToList();
            clone.ProRenderGpuDevices = ProRenderGpuDevices.Select(d => (INeurayGpuDevice)d.Clone()).ToList();
            return clone;
        }

        /// <summary>
        /// The user settings hold the device choice of ProRender (CPU, its load and the GPUs) and the maximum
        /// CPU load; they hold no Iray GPUs, so those stay empty.
        /// </summary>
        public static NeurayDeviceConfiguration CopyFromUserSettings(IUserSettings userSettings)
        {
            var config = new NeurayDeviceConfiguration();
            if (userSettings == null) return config;
            config.IsCpuEnabled = userSettings.ProRenderIsCpuEnabled;
            config.CpuLoad = userSettings.ProRenderCpuLoad;
            config.MaximumCpuLoad = userSettings.MaximumCpuLoad;
            config.ProRenderGpuDevices = userSettings.ProRenderGpuDevices.FromStringCollection().OfType<INeurayGpuDevice>().ToList();
            return config;
        }

        public static void CopyToUserSettings(INeurayDeviceConfiguration config, IUserSettings userSettings)
        {
            if (config == null || userSettings == null) return;
            userSettings.ProRenderIsCpuEnabled = config.IsCpuEnabled;
            userSettings.ProRenderCpuLoad = config.CpuLoad;
            userSettings.MaximumCpuLoad = config.MaximumCpuLoad;
            userSettings.ProRenderGpuDevices = config.ProRenderGpuDevices.OfType<IGpuDevice>().ToList().ToStringCollection();
        }

        /// <summary>
        /// The user's configuration with what the started renderer uses: its CPU state and load, its
        /// processor count as the maximum load, and its GPUs as the Iray GPUs.
        /// </summary>
        public static NeurayDeviceConfiguration CopyFromNeuray(INeurayApi neuray, IUserSettings userSettings)
        {
            var config = CopyFromUserSettings(userSettings);
            if (neuray == null) return config;
            config.IsCpuEnabled = neuray.IsCpuEnabled(null);
            config.CpuLoad = neuray.GetCpuLoad();
            config.MaximumCpuLoad = neuray.GetCpuProcessourCount();
            config.GpuDevices = new List<INeurayGpuDevice>();
            for (uint id = 0; id < neuray.GetNumberOfGpus(); id++)
            {
                string name;
                neuray.GetGpuName(id, out name);
                config.GpuDevices.Add(new GpuDevice
                {
                    Id = id,
                    Name = name,
                    IsEnabled = neuray.IsGpuEnabled(id, null),
                    ProcessourCount = neuray.GetGpuProcessourCount(id),
                    MemorySize = neuray.GetGpuMemorySize(id),
                    CudaDeviceId = neuray.GetGpuCudaDeviceId(id),
                    CudaComputeCapabilityMajor = neuray.GetGpuCudaComputeCapabilityMajor(id),
                    CudaComputeCapabilityMinor = neuray.GetGpuCudaComputeCapabilityMinor(id)
                });
            }

            return config;
        }
    }
}
