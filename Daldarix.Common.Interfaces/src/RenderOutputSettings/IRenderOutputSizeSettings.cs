/*
 * Size settings: settable reference width and height in pixels, and a read-only print resolution
 * in DPI.
 */
using Daldarix.Common.Interfaces.Controls;

namespace Daldarix.Common.Interfaces.RenderOutputSettings
{
    public interface IRenderOutputSizeSettings : IRenderOutputSubSettings
    {
        uint ReferenceWidthPixels { get; set; }

        uint ReferenceHeightPixels { get; set; }

        double PrintResolutionDpi { get; }
    }
}
