/*
 * Stereo output variants, serializable and displayed through EnumLocalizedConverter.
 */
using Daldarix.Common.Base.TypeConverters;
using System;
using System.ComponentModel;
using System.Reflection;

namespace Daldarix.Common.Interfaces.Offline
{
    [Serializable, Obfuscation(Exclude = true), TypeConverter(typeof(EnumLocalizedConverter))]
    public enum StereoPostfix
    {
        /// <summary>
        /// Implicit values run Left 0, Right 1, Anaglyph 2, TopBottom 3, so Left is the default
        /// value.
        /// </summary>
        [Description("EnumResources.EnumResource.StereoPostfix_Left")]
        Left,
        [Description("EnumResources.EnumResource.StereoPostfix_Right")]
        Right,
        [Description("EnumResources.EnumResource.StereoPostfix_Anaglyph")]
        Anaglyph,
        [Description("EnumResources.EnumResource.StereoPostfix_TopBottom")]
        TopBottom
    }
}
