namespace Daldarix.Common.Base.General
{
    /// <summary>
    /// Which of the minimum and maximum bounds a number check enforces.
    /// </summary>
    public enum NumberValidationSetting
    {
        MinAndMax,
        MinOnly,
        MaxOnly,
        /// <summary>
        /// The setting a number box starts with.
        /// </summary>
        Default = MinAndMax
    }
}
