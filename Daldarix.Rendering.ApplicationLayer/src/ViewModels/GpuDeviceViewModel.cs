/*
 * Wraps a GpuDevice for binding, exposing its name, a multi-line description and an enabled flag.
 * When no device is set, every getter falls back to an empty string or false. Replacing the device
 * notifies all properties at once.
 */
using System;
using Daldarix.Cloud.Common;
using Daldarix.Presentation.BasicControls;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
    [System.Reflection.Obfuscation(Exclude = true)]   
    public class GpuDeviceViewModel : BaseViewModel
    {
        private GpuDevice _gpuDevice;

        #region Properties

        public string Name => GpuDevice?.Name ?? string.Empty;

        public string Description
        {
            get
            {
                if (GpuDevice == null)
                    return string.Empty;
                // The memory line divides MemorySize by 1024 twice and rounds it, so 8589934592
                // shows as "8192 MB".
                return $"{Name}\n" +
                       $"Video Memory: {(int)Math.Round(GpuDevice.MemorySize / (1024.0 * 1024.0))} MB\n" +
                       $"Device Id: {GpuDevice.Id}\n" +
                       $"CUDA Id: {GpuDevice.CudaDeviceId}\n" +
                       $"CUDA Compute Capability: {GpuDevice.CudaComputeCapabilityMajor}.{GpuDevice.CudaComputeCapabilityMinor}";
            }
        }

        public bool IsEnabled
        {
            get { return GpuDevice?.IsEnabled ?? false; }
            set
            {
                // Without a device, the assigned value is dropped and the getter stays false, but
                // listeners are still notified.
                if (GpuDevice != null)
                {
                    GpuDevice.IsEnabled = value;
                }
                RaiseThisPropertyChanged(nameof(IsEnabled));
            }
        }

        public GpuDevice GpuDevice
        {
            get { return _gpuDevice; }
            set
            {
                // An equal device returns early, so reassigning it raises no notification.
                if (Equals(_gpuDevice, value)) return;
                _gpuDevice = value;
                RaiseAllPropertiesChanged();
            }
        }

        #endregion
    }
}
