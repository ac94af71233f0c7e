/*
 * Holds an ordered list of drawing passes with a render target as input, plus a delegate slot that
 * SetContextToWriteToInput can use to point a pass at that input.
 */
using System.Collections.Generic;
using Daldarix.LorbeTra.Drawing.Low;

namespace Daldarix.LorbeTra.Drawing.Interfaces
{
    public delegate void SetContextToWriteToInputDelegate(IDrawingPass pass);

    public interface IPassSequence
    {
        List<IDrawingPass> Passes { get; }

        RenderTarget PassSequenceInput { get; set; }

        SetContextToWriteToInputDelegate SetContextToInputDelegate { get; set; }

        void SetContextToWriteToInput(IDrawingPass pass);
    }
}
