using System.Reflection;

namespace Daldarix.LorbeTra.Drawing.Interfaces
{
    /// <summary>
    /// How successive frames are accumulated.
    /// </summary>
    [Obfuscation( Exclude = true )]
    public enum AccumulationModes
    {
        /// <summary>
        /// Values are positional, so adding a mode before None changes the numeric value of None.
        /// </summary>
        Clear,
        FrameAveraging,
        FrameBlending,
        None
    }
}
