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
        None,

        /// <summary>
        /// The names the project drawing controllers use: the first sample restarts the average,
        /// later samples join it, or a fixed blend weight is used.
        /// </summary>
        SingleSample = Clear,
        BlendSamples = FrameAveraging,
        FixedBlendValue = FrameBlending
    }
}
