/*
 * Ways a decal gets its mask: none, an embedded alpha mask, a separate mask file, or brightness
 * read as opacity. Each of these has a label resource key.
 */
using System.Reflection;
using System.ComponentModel;
using Daldarix.Common.Base.TypeConverters;

namespace Daldarix.Common.Base.Types
{
    [Obfuscation(Exclude = true)]
    [TypeConverter(typeof(EnumLocalizedConverter))]
    public enum DecalMaskType
    {
        [Description("CommonResources.CommonResource.C_None")]
        None,
        [Description("CommonResources.CommonResource.C_EmbeddedAlphaMask")]
        EmbeddedAlphaMask,
        [Description("CommonResources.CommonResource.C_AlphaMaskFile")]
        AlphaMaskFromFile,
        [Description("DecalResources.DecalResource.DV_Use_Brightness_as_Opacity_Content")]
        BrightnessAsOpacity,
        /// <summary>
        /// Black, Alpha and Luminance have no Description, so they carry no resource key for a
        /// label.
        /// </summary>
        Black,
        Alpha,
        Luminance
    }
}
