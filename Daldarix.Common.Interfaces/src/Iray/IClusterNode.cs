using System;

namespace Daldarix.Common.Interfaces.Iray
{
    /// <summary>
    /// Represents one node in a rendering cluster.
    /// </summary>
    public interface IClusterNode : IDisposable
    {
        /// <summary>
        /// Gets the IP address of the cluster node.
        /// </summary>
        string Address { get; }
        /// <summary>
        /// Counts and loads as reported by the node; memory units are not stated here.
        /// </summary>
        int GpuCount { get; }
        int CpuCount { get; }
        float GpuLoad { get; }
        float CpuLoad { get; }
        int TotalMainMemory { get; }
        int FreeMainMemory { get; }
        int TotalGpuMemory { get; }
        int FreeGpuMemory { get; }        
        string User { get; }
        
    }
}
