/*
 * Extension methods that answer questions about image and movie output formats. Some compare
 * against enum members directly; others read attributes placed on the enum values. GetOutputFormat
 * maps a file extension back to an ImageOutputFormats value.
 */
using System;
using Daldarix.Common.Base.Attributes;
using Daldarix.Common.Base.General;
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Base.ExtensionMethods
{
    public static class ImageOutputFormatsExtensions
    {
        public static Boolean IsHDR(this ImageOutputFormats format)
        {
            // Both EXR and HDR count as high dynamic range; IsEXR below picks out EXR only.
            return format == ImageOutputFormats.EXR || format == ImageOutputFormats.HDR;
        }

        public static Boolean IsEXR(this ImageOutputFormats format)
        {
            return format == ImageOutputFormats.EXR;
        }

        public static Boolean IsBrowsable(this ImageOutputFormats format)
        {
            return EnumHelpers.IsBrowsable<ImageOutputFormats>(format);
        }

        public static Boolean SupportsAlpha(this ImageOutputFormats format)
        {
            return AlphaSupportAttribute.IsSupported(format);
        }

        public static String GetExtension(this ImageOutputFormats format)
        {
            return FileExtensionAttribute.GetExtension(format);
        }

        /// <summary>
        /// The extension of a movie format, from its FileExtensionAttribute.
        /// </summary>
        public static String GetAnimExtension(this AnimationOutputFormats format)
        {
            return FileExtensionAttribute.GetExtension(format);
        }

        /// <summary>
        /// The reverse of GetExtension, resolved through FileExtensionAttribute from the extension
        /// string.
        /// </summary>
        public static ImageOutputFormats GetOutputFormat(this string extension)
        {
            return FileExtensionAttribute.GetEnumValueFromExtension<ImageOutputFormats>(extension);
        }
    }
}
