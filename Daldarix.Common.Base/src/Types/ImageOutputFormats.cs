/*
 * Image formats for output. Each member has a label resource key and a FileExtension attribute
 * giving the suffix with its leading dot; TIFF maps to ".tif". Some formats also carry
 * AlphaSupport(false).
 */
using System.ComponentModel;
using System.Reflection;
using Daldarix.Common.Base.Attributes;
using Daldarix.Common.Base.TypeConverters;

namespace Daldarix.Common.Base.Types
{
    /// <summary>
    /// Supported formats and associated file extensions for image output.
    /// </summary>
    [Obfuscation(Exclude = true)]
    [TypeConverter(typeof(EnumLocalizedConverter))]
    public enum ImageOutputFormats
    {
        /// <summary>
        /// JPG, HDR and PSD are marked AlphaSupport(false). BMP, TIFF, TGA, EXR and PNG carry no
        /// AlphaSupport attribute at all.
        /// </summary>
        [Description("EnumResources.EnumResource.ImageOutputFormats_JPG")]
        [FileExtension(".jpg")]
        [AlphaSupport(false)]
        JPG,
        [Description("EnumResources.EnumResource.ImageOutputFormats_BMP")]
        [FileExtension(".bmp")]
        BMP,
        [Description("EnumResources.EnumResource.ImageOutputFormats_TIFF")]
        [FileExtension(".tif")]
        TIFF,
        /// <summary>
        /// Browsable(false) hides TGA from property browsers that honor the attribute. It remains a
        /// valid value with its own extension.
        /// </summary>
        [Description("EnumResources.EnumResource.ImageOutputFormats_TGA")]
        [Browsable(false)]
        [FileExtension(".tga")]
        TGA,
        [Description("EnumResources.EnumResource.ImageOutputFormats_EXR")]
        [FileExtension(".exr")]
        EXR,
        [Description("EnumResources.EnumResource.ImageOutputFormats_HDR")]
        [FileExtension(".hdr")]
        [AlphaSupport(false)]
        HDR,
        [Description("EnumResources.EnumResource.ImageOutputFormats_PSD")]
        [FileExtension(".psd")]
        [AlphaSupport(false)]
        PSD,
        [Description("EnumResources.EnumResource.ImageOutputFormats_PNG")]
        [FileExtension(".png")]
        PNG
    }
}
