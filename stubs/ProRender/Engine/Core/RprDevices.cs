// Stand-in for the ProRender engine's device list (LANLETRA.ProRender.Engine.Core.RprDevices, RprRenderDevice): without the native library no device is found.
using System.Collections.Generic;
using System.Linq;

namespace LANLETRA.ProRender.Engine.Core
{
    public class RprRenderDevice
    {
        public uint Flag { get; set; }
        public string Name { get; set; }
        public string PublicName { get; set; }
        public bool IsWhiteListed { get; set; }
        public bool SupportsHybrid { get; set; }

        /// <summary>
        /// In megabytes.
        /// </summary>
        public long VideoMemory { get; set; }
    }

    public static class RprDevices
    {
        private static readonly List<RprRenderDevice> Devices = new List<RprRenderDevice>();

        public static bool HasWhiteListedRenderDevice => Devices.Any(d => d.IsWhiteListed);

        public static List<RprRenderDevice> GetRenderDevices(bool allowNonWhiteListed)
            => Devices.Where(d => allowNonWhiteListed || d.IsWhiteListed).ToList();

        public static RprRenderDevice GetRenderDevice(int index) => Devices[index];
    }
}
