using Daldarix.LorbeTra.Drawing.Interfaces;

namespace Daldarix.LorbeTra.ProjectDrawing.Interfaces
{
    /// <summary>
    /// The <see cref="IViewportDrawingExtension"/> represents a module
    /// that injects additional drawing semantics into the world pass
    /// of an <see cref="IProjectDrawingStrategy"/>.
    /// </summary>
    public interface IViewportDrawingExtension
    {
        /// <summary>
        /// Orders extensions within a pass.
        /// </summary>
        int Priority { get; }
        /// <summary>
        /// Adds this extension's drawing steps to the strategy's world pass.
        /// </summary>
        void BuildWorldPass(IProjectDrawingStrategy strategy, IDrawingPass pass);
    }
}
