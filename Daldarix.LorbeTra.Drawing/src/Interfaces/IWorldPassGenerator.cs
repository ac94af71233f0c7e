/*
 * Builds the world passes and a separate manipulator pass for a frame, and adds overlay noise to a
 * drawing pass, a step named for removing banding.
 */
using Daldarix.LorbeTra.Drawing.Shader.Base;
using Daldarix.LorbeTra.Drawing.Base;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.LorbeTra.Drawing.Events;
using System.Reflection;

using Daldarix.Common.Interfaces.Progress;
using Daldarix.LorbeTra.Drawing.Low;
using Daldarix.LorbeTra.Drawing.Pass;

namespace Daldarix.LorbeTra.Drawing.Interfaces
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public interface IWorldPassGenerator
    {
        IPassSequence GeneratePasses(BaseFrameContext frame);

        IPassSequence GenerateManipulatorPass(BaseFrameContext frame);

        void BuildOverlayNoiseToRemoveBanding(DrawingPass drawingPass);
    }
}
