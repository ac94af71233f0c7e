/*
 * Lists the resolution caps offered as an option, from unlimited down to 480 by 270. Each member's
 * Description holds a resource key, and EnumLocalizedConverter is attached to localize it.
 */
using System.ComponentModel;
using System.Reflection;
using Daldarix.Common.Base.Attributes;
using Daldarix.Common.Base.TypeConverters;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
    [TypeConverter(typeof(EnumLocalizedConverter))]
    [Obfuscation(Exclude = true)]
    public enum MaxResolutions
    {
        /// <summary>
        /// Unlimited is the first member, so it has value 0 and is what an uninitialized field of
        /// this type holds.
        /// </summary>
        [Description("OptionsResources.OptionsResource.OW_Fill_Window_Content")]
        Unlimited,
        /// <summary>
        /// Every cap keeps a 16:9 ratio, e.g. 3840/2160 = 1.777…. The caps descend, so a larger
        /// member value means a smaller cap.
        /// </summary>
        [Description("OptionsResources.OptionsResource.OW_Max_Res_3840x2160")]
        Max3840X2160,
        [Description("OptionsResources.OptionsResource.OW_Max_Res_2880x1620")]
        Max2880X1620,
        [Description("OptionsResources.OptionsResource.OW_Max_Res_1920x1080")]
        Max1920X1080,
        [Description("OptionsResources.OptionsResource.OW_Max_Res_1280x720")]
        Max1280X720,
        [Description("OptionsResources.OptionsResource.OW_Max_Res_960x540")]
        Max960X540,
        [Description("OptionsResources.OptionsResource.OW_Max_Res_640x360")]
        Max640X360,
        [Description("OptionsResources.OptionsResource.OW_Max_Res_480x270")]
        Max480X270
    }
}
