using System.Reflection;

namespace Daldarix.LorbeTra.Drawing.Base
{
    /// <summary>
    /// The various types of environment map a node can request.
    /// </summary>
    [Obfuscation(Exclude=true)]
    public enum EnvironmentMapTypes
    {
        /// <summary>
        /// Reflection is pinned to 0 and the rest follow in order, so Count equals the number of
        /// map kinds (7).
        /// </summary>
        Reflection = 0,
        SourceDownsampled128,
        SourceDownsampled32,
        DiffuseBlur,
        SHData,
        PreFiltered,
        BRDF,
        Count,

        /// <summary>
        /// The environment as the lat-long export reads it.
        /// </summary>
        AverageColor = Reflection
    }
}
