namespace Pfim
{
    /// <summary>
    /// Target Format
    /// </summary>
    public enum TargetFormat
    {
        /// <summary>
        /// Don't alter the image after loading
        /// Performs best - but you need to know system pixel format!!!
        /// </summary>
        Native
    }
}
