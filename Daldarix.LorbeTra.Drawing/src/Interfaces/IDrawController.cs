using System.Reflection;
using System.Windows;
using Daldarix.Common.Interfaces.Drawing;

namespace Daldarix.LorbeTra.Drawing.Interfaces
{
    /// <summary>
    /// Represents a controller that registers as a view to a document that wants to draw into whatever type of <see cref="IDrawControl"/> it owns.
    /// </summary>
    /// <remarks>
    ///     This controller provides an abstraction from the underlying drawing logic and physical device <see cref="IDrawControl"/>. This allows a design time
    ///     control to be used without device dependency but can be seamlessly "activated" at runtime when it returns and actual control.
    /// </remarks>
    [Obfuscation(Exclude = true)]
    public interface IDrawController
    {
        /// <summary>
        /// Gets or sets the drawing target control.
        /// </summary>
        IDrawControl DrawControl { get; }

        /// <summary>
        /// Gets or sets the viewport rect.
        /// </summary>
        Rect ViewportTarget { get; set; }

        /// <summary>
        /// Sets specific IDrawControl as drawing target.
        /// </summary>
        void SetControlTarget( IDrawControl target );

        /// <summary>
        /// Invokes drawing.
        /// </summary>
        void DoDrawing( QueueFrameType queuedFrameType, int framecount, bool doPresent, Daldarix.Common.Interfaces.Progress.IProgressState progressState );

        /// <summary>
        /// Presents the present viewport to the target.
        /// </summary>
        void DoDrawingPresentation();
    }
}
