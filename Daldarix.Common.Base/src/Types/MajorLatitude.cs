/*
 * Named latitude lines plus None at 0. Each Description is a resource key for its label.
 */
using System.ComponentModel;
using System.Reflection;
using Daldarix.Common.Base.TypeConverters;

namespace Daldarix.Common.Base.Types
{
    [Obfuscation(Exclude = true)]
    [TypeConverter(typeof(EnumLocalizedConverter))]
    public enum MajorLatitude
    {
        [Description("CommonResource.C_None")]
        None,
        /// <summary>
        /// The lines run north to south, so the value rises southward: ArcticCircle 1,
        /// TropicOfCancer 2, Equator 3, TropicOfCapricorn 4, AntarcticCircle 5.
        /// </summary>
        [Description("NodePropertiesResource.SSNV_LatitudeSelectorControl_ArcticCircle")]
        ArcticCircle,
        [Description("NodePropertiesResource.SSNV_LatitudeSelectorControl_Tropic_of_Cancer")]
        TropicOfCancer,
        [Description("NodePropertiesResource.SSNV_LatitudeSelectorControl_Equator")]
        Equator,
        [Description("NodePropertiesResource.SSNV_LatitudeSelectorControl_Tropic_of_Capricorn")]
        TropicOfCapricorn,
        [Description("NodePropertiesResource.SSNV_LatitudeSelectorControl_Antarctic_Circle")]
        AntarcticCircle
    }
}
