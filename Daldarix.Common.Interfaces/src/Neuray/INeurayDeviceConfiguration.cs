/*
 * Cloneable device settings: a CPU switch with current and maximum load, and two separate GPU
 * lists, GpuDevices and ProRenderGpuDevices.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Daldarix.Common.Interfaces.Neuray
{
    [Obfuscation(Exclude = true)]
    public interface INeurayDeviceConfiguration : ICloneable
    {
        bool IsCpuEnabled { get; set; }
        float CpuLoad { get; set; }
        float MaximumCpuLoad { get; set; }
        List<INeurayGpuDevice> GpuDevices { get; set; }
        List<INeurayGpuDevice> ProRenderGpuDevices { get; set; }
    }
}
