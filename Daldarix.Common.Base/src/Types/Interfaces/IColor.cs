namespace Daldarix.Common.Base.Types.Interfaces
{
    /// <summary>
    /// Interface for a color space type.
    /// </summary>
    public interface IColor
    {
        /// <summary>
        /// Exposes a method to convert from this color space type to Color4F.
        /// </summary>
        /// <returns></returns>
        Color4F ToColor4F();

        /// <summary>
        /// Property whch indicates if the color space supports alpha.
        /// </summary>
        bool SupportsAlpha { get; }
    }
}
