/*
 * Holds output size settings: a 1920 by 1080 pixel reference size and a print resolution of 96 dpi
 * by default.
 */
using Daldarix.Common.Interfaces.RenderOutputSettings;

namespace Daldarix.RenderOutputSettings.Settings
{
    public class RenderOutputSizeSettings : IRenderOutputSizeSettings
    {
        public double PrintResolutionDpi { get; set; } = 96;
        public uint ReferenceWidthPixels { get; set; } = 1920;
        public uint ReferenceHeightPixels { get; set; } = 1080;
    }
}
