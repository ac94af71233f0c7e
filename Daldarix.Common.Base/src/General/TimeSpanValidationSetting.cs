/*
 * Selects which bounds a time span check applies: both, minimum only or maximum only.
 */
namespace Daldarix.Common.Base.General
{
    public enum TimeSpanValidationSetting
    {
        MinAndMax,
        MinOnly,
        MaxOnly
    }
}
