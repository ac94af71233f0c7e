/*
 * Media output settings: image and video formats, whether alpha is included, and a read-only
 * KeepSource flag.
 */
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Controls;

namespace Daldarix.Common.Interfaces.RenderOutputSettings
{
    public interface IRenderOutputMediaSettings : IRenderOutputSubSettings
    {
        ImageOutputFormats ImageFormat { get; set; }

        AnimationOutputFormats VideoFormat { get; set; }

        bool IncludeAlpha { get; set; }

        bool KeepSource { get; }
    }
}
