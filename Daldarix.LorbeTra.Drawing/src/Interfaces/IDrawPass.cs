/*
 * Declares the step that draws one IDrawingPass with a SyncFlushWrapper and a progress state; the
 * adapter context binds it to DrawPass.
 */
using System.Reflection;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.LorbeTra.Drawing.Manage;

namespace Daldarix.LorbeTra.Drawing.Interfaces
{
    [Obfuscation(Exclude = true)]
    public interface IDrawPass
    {
        /// <summary>
        /// Draws the a drawing pass.
        /// </summary>
        void DrawDrawingPass( IDrawingPass pass, SyncFlushWrapper flusher, IProgressState progressState );
    }
}
