namespace Daldarix.Presentation.BasicControls
{
    /// <summary>
    /// How an <see cref="ExtendedSlider"/>'s value reads as text.
    /// </summary>
    public enum ExtendedSliderTextEnum
    {
        /// <summary>
        /// The value as it is.
        /// </summary>
        ExtNumber,

        /// <summary>
        /// The value in minutes, read as hours and minutes.
        /// </summary>
        ExtHourMinute
    }
}
