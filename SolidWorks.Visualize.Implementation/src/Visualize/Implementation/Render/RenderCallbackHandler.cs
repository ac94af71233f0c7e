/*
 * Turns preview and render-action callbacks into events: each On method raises its matching event
 * with the same arguments, and does nothing when no handler is subscribed.
 */
using SolidWorks.Visualize.Interfaces;

namespace SolidWorks.Visualize.Implementation.Render
{
    public class RenderCallbackHandler : IRenderCallbackHandler
    {
        public event PreviewRequestHandler PreviewRequested;

        public event ChangeRenderActionHandler RenderActionChanged;

        public void OnPreviewRequested(int width, int height)
        {
            PreviewRequested?.Invoke(width, height);
        }

        public void OnRenderActionRequested(RenderAction_e renderAction)
        {
            RenderActionChanged?.Invoke(renderAction);
        }
    }
}
