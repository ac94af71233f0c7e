/*
 * Holds the interactive output settings, by default one orbit of 30 images running from angle 0 to
 * 360, and they are serialized with the rest of the job.
 */
using Daldarix.Common.Base.Renderer;
using Daldarix.Common.Interfaces.RenderOutputSettings;

namespace Daldarix.RenderOutputSettings.Settings
{
    public class RenderOutputInteractiveSettings : IRenderOutputInteractiveSettings
    {
        public RenderOutputInteractiveType InteractiveType { get; set; } = RenderOutputInteractiveType.Orbits;
        public ushort NumOrbits { get; set; } = 1;
        public uint NumImagesPerOrbit { get; set; } = 30;
        public float StartAngle { get; set; }
        public float EndAngle { get; set; } = 360;
    }
}
