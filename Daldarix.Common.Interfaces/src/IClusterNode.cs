/*
 * Read-only description of one cluster node: address and user, CPU and GPU counts and loads, and
 * total and free main and GPU memory.
 */
using System;

namespace Daldarix.Common.Interfaces
{
    public interface IClusterNode: IDisposable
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
