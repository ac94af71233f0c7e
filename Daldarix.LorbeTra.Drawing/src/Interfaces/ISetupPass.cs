/*
 * Offers two calls on a drawing pass: BuildShaders, which reports through an IProgressState, and
 * Setup, which also takes an iteration number.
 */
using Daldarix.LorbeTra.Drawing.Shader.Base;
using Daldarix.LorbeTra.Drawing.Base;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.LorbeTra.Drawing.Events;
using System.Reflection;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.LorbeTra.Drawing.Low;

namespace Daldarix.LorbeTra.Drawing.Interfaces
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public interface ISetupPass
    {
        void BuildShaders(IDrawingPass drawingPass, IProgressState progressState);

        void Setup(IDrawingPass drawingPass, int iterationnumber);
    }
}
