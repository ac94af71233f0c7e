using SolidWorks.Visualize.Implementation.Render;

namespace SolidWorks.Visualize.Interfaces
{
    /// <summary>
    /// Implemented by the caller of StartRender: it is told of each change of the render, and raises the
    /// events to stop the render or to ask for a preview.
    /// </summary>
    public interface IRenderNotificationHandler
    {
        event ChangeRenderActionHandler RenderActionChanged;
        event PreviewRequestHandler PreviewRequested;
        void RendererPropertyChangedNotify(RenderProperty_e property, IRendererPropertiesStatus status);
    }
}
