/*
 * Video container formats for animation output. Each member carries a resource key for its label
 * and a FileExtension attribute holding the file suffix, leading dot included.
 */
using System;
using System.Reflection;
using System.ComponentModel;
using Daldarix.Common.Base.Attributes;
using Daldarix.Common.Base.TypeConverters;

namespace Daldarix.Common.Base.Types
{
    [Serializable]
    [Obfuscation(Exclude = true)]
    [TypeConverter(typeof(EnumLocalizedConverter))]
    public enum AnimationOutputFormats
    {
        /// <summary>
        /// Implicit values MP4 0, FLV 1, MKV 2, so a new format should be appended to keep stored
        /// numbers valid.
        /// </summary>
        [Description("EnumResources.EnumResource.AnimationOutputFormats_MP4")]
        [FileExtension(".mp4")]
        MP4,        // MPEG4
        [Description("EnumResources.EnumResource.AnimationOutputFormats_FLV")]
        [FileExtension(".flv")]
        FLV,        // Flash Video
        [Description("EnumResources.EnumResource.AnimationOutputFormats_MKV")]
        [FileExtension(".mkv")]
        MKV         // Matroska MKV file format
    }
}
