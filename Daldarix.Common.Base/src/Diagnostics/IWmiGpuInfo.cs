using System.Reflection;
using System;

namespace Daldarix.Common.Base.Diagnostics
{
    /// <summary>
    /// Interface for WMI's (Windows Management Instrumentation) GPU information data.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IWmiGpuInfo : IGpuInfoBase
    {
        /// <summary>
        /// Adapter fields as reported by WMI.
        /// </summary>
        string Description { get; }
        string AdapterCompatibility { get; }
        /// <summary>
        /// Parsed as a Version so drivers can be compared against minimum versions.
        /// </summary>
        Version DriverVersion { get; }
    }
}
