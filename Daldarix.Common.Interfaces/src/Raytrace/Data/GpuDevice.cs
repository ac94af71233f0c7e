/*
 * Settings record that pairs a GPU identifier with an enabled flag.
 */
namespace Daldarix.Common.Interfaces.Raytrace.Data
{
    public class GpuDevice
    {
        public uint GpuId { get; set; }
        public bool Enabled { get; set; }
    }
}
