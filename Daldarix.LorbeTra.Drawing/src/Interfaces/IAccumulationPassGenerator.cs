using System.Reflection;
using Daldarix.LorbeTra.Drawing.Base;

namespace Daldarix.LorbeTra.Drawing.Interfaces
{
    /// <summary>
    /// Builds the accumulation passes for a frame and returns them as a single pass sequence for
    /// drawing.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IAccumulationPassGenerator
    {
        /// <summary>
        ///      Generates the accumulation passes.
        /// </summary>
        ///
        /// <param name="frame">    The frame. </param>
        ///
        /// <returns>
        ///     The accumulation passes.
        /// </returns>
        IPassSequence GenerateAccumulationPasses(BaseFrameContext frame);
    }
}
