namespace SolidWorks.Visualize.Interfaces
{
    /// <summary>
    /// Handed to the caller of StartRender2: it stops the render or asks for a preview of the given size.
    /// </summary>
    public interface IRenderCallbackHandler
    {
        void OnPreviewRequested(int width, int height);
        void OnRenderActionRequested(RenderAction_e renderAction);
    }
}
