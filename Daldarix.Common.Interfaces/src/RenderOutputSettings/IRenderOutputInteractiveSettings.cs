/*
 * Interactive output settings: the type and the start and end angles are read-only here, while the
 * orbit count and images per orbit can be set.
 */
using Daldarix.Common.Base.Renderer;
using Daldarix.Common.Interfaces.Controls;

namespace Daldarix.Common.Interfaces.RenderOutputSettings
{
    public interface IRenderOutputInteractiveSettings : IRenderOutputSubSettings
    {
        RenderOutputInteractiveType InteractiveType { get; }

        float StartAngle { get; }

        float EndAngle { get; }

        ushort NumOrbits { get; set; }

        uint NumImagesPerOrbit { get; set; }
    }
}
