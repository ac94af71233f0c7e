/*
 * Collects overlays through ClearOverlays and InsertOverlay, each with a type and one or two
 * indices. It emits them either as a pass sequence for a frame or into an existing DrawingPass.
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
    public interface IOverlayPassGenerator
    {
        void ClearOverlays();

        void InsertOverlay(OverlayTypes type, int index);

        void InsertOverlay(OverlayTypes type, int index, int index2);

        IPassSequence GeneratePasses(BaseFrameContext frame);

        void BuildOverlays(BaseFrameContext frame, DrawingPass drawingPass);
    }
}
