/*
 * Viewport size as doubles, its draw control, and a start/stop pair for dragging.
 */
namespace Daldarix.Common.Interfaces.Drawing
{
    public interface IViewport
    {
        double Width { get; }

        double Height { get; }

        IDrawControl DrawControl { get; }

        void StartDragging();

        void StopDragging();
    }
}
