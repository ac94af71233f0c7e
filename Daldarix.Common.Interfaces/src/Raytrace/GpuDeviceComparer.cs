/*
 * Lets collections and LINQ treat two GPU device objects with matching identity, capability, name
 * and enabled state as the same device.
 */
using System.Collections.Generic;

namespace Daldarix.Common.Interfaces.Raytrace
{
    /// <summary>
    /// Compares GPU devices by their values.
    /// </summary>
    public class GpuDeviceComparer : IEqualityComparer<IGpuDevice>
    {
        public bool Equals(IGpuDevice x, IGpuDevice y)
        {
            // The same instance, or both null, counts as equal.
            if (ReferenceEquals(x, y)) return true;
            if (x == null || y == null) return false;

            return x.Id == y.Id &&
                   x.ProcessourCount == y.ProcessourCount &&
                   x.MemorySize == y.MemorySize &&
                   x.CudaDeviceId == y.CudaDeviceId &&
                   x.CudaComputeCapabilityMajor == y.CudaComputeCapabilityMajor &&
                   x.CudaComputeCapabilityMinor == y.CudaComputeCapabilityMinor &&
                   x.Name == y.Name &&
                   x.IsEnabled == y.IsEnabled;
        }

        /// <summary>
        /// Hashes only Id, CudaDeviceId, Name and IsEnabled, a subset of what Equals compares, so
        /// devices that compare equal always get the same hash.
        /// </summary>
        public int GetHashCode(IGpuDevice obj)
        {
            // Unchecked lets the multiply-and-add wrap on overflow instead of throwing.
            unchecked
            {
                int hash = 17;
                hash = hash * 23 + obj.Id.GetHashCode();
                hash = hash * 23 + obj.CudaDeviceId;
                hash = hash * 23 + (obj.Name?.GetHashCode() ?? 0);
                hash = hash * 23 + obj.IsEnabled.GetHashCode();
                return hash;
            }
        }
    }
}
