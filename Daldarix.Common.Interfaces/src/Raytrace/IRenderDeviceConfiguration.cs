using System;
using System.Collections.Generic;
using System.Reflection;
using Daldarix.Common.Base.Types.Interfaces;

namespace Daldarix.Common.Interfaces.Raytrace
{
    [Obfuscation(Exclude = true)]
    public interface IRenderDeviceConfiguration : ICloneable
    {
        /// <summary>
        /// CPU load is only relevant while IsCpuEnabled is true.
        /// </summary>
        bool IsCpuEnabled { get; set; }

        float CpuLoad { get; set; }

        /// <summary>
        /// Upper bound for CpuLoad.
        /// </summary>
        float MaximumCpuLoad { get; set; }

        List<IGpuDevice> GpuDevices { get; set; }

        /// <summary>
        /// The GPUs chosen for ProRender, kept apart from the current renderer's GpuDevices.
        /// </summary>
        List<IGpuDevice> ProRenderGpuDevices { get; set; }

        /// <summary>
        /// A method rather than a property, so it is worked out from GpuDevices on each call.
        /// </summary>
        bool IsGpuEnabled();
    }
}
