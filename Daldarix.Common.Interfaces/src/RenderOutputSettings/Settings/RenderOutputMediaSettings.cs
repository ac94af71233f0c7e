/*
 * Holds the media output choices for a render as settable properties; the image format starts as
 * PNG, the video format as MP4, and encoded movie frames are kept unless changed.
 */
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.RenderOutputSettings;

namespace Daldarix.RenderOutputSettings.Settings
{
    public class RenderOutputMediaSettings : IRenderOutputMediaSettings
    {
        public ImageOutputFormats ImageFormat { get; set; } = ImageOutputFormats.PNG;
        public AnimationOutputFormats VideoFormat { get; set; } = AnimationOutputFormats.MP4;
        /// <summary>
        /// Has no initializer, so alpha is left out until a caller sets this to true.
        /// </summary>
        public bool IncludeAlpha { get; set; }

        /// <summary>
        /// Whether the frames of an encoded movie are kept.
        /// </summary>
        public bool KeepSource { get; set; } = true;
    }
}
