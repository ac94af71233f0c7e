using System.Reflection;

namespace Daldarix.UI.SunSkyEnvironment
{

    // Values are numbered implicitly from zero, so None is the default. The rest run from north to
    // south, and inserting or reordering members changes their numeric values.
    [Obfuscation(Exclude = true)]
    #region enum MajorLatitude

    /// <summary>
    /// An enumeration for the common major latitudes.
    /// </summary>
    public enum MajorLatitude
    {
        /// <summary>
        /// No major latitude.
        /// </summary>
        None,
        /// <summary>
        /// Arctic Circle.
        /// </summary>
        ArcticCircle,
        /// <summary>
        /// Tropic of Cancer.
        /// </summary>
        TropicOfCancer,
        /// <summary>
        /// Equator.
        /// </summary>
        Equator,
        /// <summary>
        /// Tropid of Capricorn.
        /// </summary>
        TropicOfCapricorn,
        /// <summary>
        /// Antarctic Circle.
        /// </summary>
        AntarcticCircle
    }
    #endregion
}
