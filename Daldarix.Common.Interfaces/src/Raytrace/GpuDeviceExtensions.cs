using System.Collections.Generic;
using System.Linq;

namespace Daldarix.Common.Interfaces.Raytrace
{
    public static class GpuDeviceExtensions
    {
        /// <summary>
        /// A new list holding a clone of each device.
        /// </summary>
        public static List<IGpuDevice> DeepClone(this List<IGpuDevice> devices)
        {
            return devices.Select(device => (IGpuDevice)device?.Clone()).ToList();
        }

        /// <summary>
        /// Same devices by value, in the same order; two null lists are equal.
        /// </summary>
        public static bool AreEqual(this List<IGpuDevice> devices, List<IGpuDevice> others)
        {
            if (devices == null || others == null)
                return devices == others;

            return devices.SequenceEqual(others, new GpuDeviceComparer());
        }
    }
}
