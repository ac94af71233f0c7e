/*
 * Read-only view of one cluster node: its address, CPU and GPU counts and loads, main and GPU
 * memory totals and free amounts, and its user.
 */
using System;

namespace Daldarix.Common.Interfaces.Neuray
{
    public interface IClusterNode : IDisposable
    {
        string Address { get; }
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
