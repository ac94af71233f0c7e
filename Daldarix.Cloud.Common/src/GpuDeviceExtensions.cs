/*
 * ImplSetter is the shared first step: it turns any IGpuDevice list into concrete GpuDevice
 * objects, and ToStringCollection uses it before handing each device to GpuDeviceConverter.
 * FromStringCollection runs the same converter the other way. A list written with
 * ToStringCollection and read back with FromStringCollection gives GpuDevice objects in the same
 * order, without any null entries.
 */
namespace Daldarix.Cloud.Common
{
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using Daldarix.Common.Interfaces.Raytrace;

    /// <summary>
    /// Converts device lists between the interface, the serializable <see cref="GpuDevice"/> and
    /// the user-settings lines of <see cref="GpuDeviceConverter"/>.
    /// </summary>
    public static class GpuDeviceExtensions
    {
        /// <summary>
        /// Drops null entries and keeps any item that is already a GpuDevice as the same object;
        /// any other implementation is copied field by field into a new GpuDevice. For example,
        /// [GpuDevice a, null, other b] gives [a, copy of b]. A null list throws from Where.
        /// </summary>
        public static List<GpuDevice> ImplSetter(this List<IGpuDevice> devices)
        {
            return devices.Where(device => device != null)
                .Select(device => device as GpuDevice ?? new GpuDevice
                {
                    Id = device.Id,
                    ProcessourCount = device.ProcessourCount,
                    MemorySize = device.MemorySize,
                    CudaDeviceId = device.CudaDeviceId,
                    CudaComputeCapabilityMajor = device.CudaComputeCapabilityMajor,
                    CudaComputeCapabilityMinor = device.CudaComputeCapabilityMinor,
                    Name = device.Name,
                    IsEnabled = device.IsEnabled
                })
                .ToList();
        }

        /// <summary>
        /// Not an extension method, and the result is lazy: the filter runs on each enumeration, so
        /// later changes to the list show up.
        /// </summary>
        public static IEnumerable<IGpuDevice> EnabledGpus(List<IGpuDevice> devices)
        {
            return devices.Where(device => device != null && device.IsEnabled);
        }

        /// <summary>
        /// Nulls never reach the converter because ImplSetter removes them first; the output lines
        /// keep the input order.
        /// </summary>
        public static StringCollection ToStringCollection(this List<IGpuDevice> devices)
        {
            var converter = new GpuDeviceConverter();
            var lines = new StringCollection();
            foreach (var device in devices.ImplSetter())
            {
                lines.Add((string)converter.ConvertTo(device, typeof(string)));
            }
            return lines;
        }

        /// <summary>
        /// A missing collection gives an empty list.
        /// </summary>
        public static List<IGpuDevice> FromStringCollection(this StringCollection lines)
        {
            var converter = new GpuDeviceConverter();
            var devices = new List<IGpuDevice>();
            if (lines != null)
            {
                foreach (var line in lines)
                {
                    // A converter result that is not a GpuDevice makes this cast throw
                    // InvalidCastException.
                    devices.Add((GpuDevice)converter.ConvertFrom(line));
                }
            }
            return devices;
        }
    }
}
