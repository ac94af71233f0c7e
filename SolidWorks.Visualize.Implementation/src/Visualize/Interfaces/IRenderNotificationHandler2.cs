namespace SolidWorks.Visualize.Interfaces
{
    /// <summary>
    /// Implemented by the caller of StartRender2: it is told of each change of the render, and is handed
    /// the object through which it stops the render or asks for a preview.
    /// </summary>
    public interface IRenderNotificationHandler2
    {
        void SetCallbackHandler(IRenderCallbackHandler callbackHandler);
        void RendererPropertyChangedNotify(RenderProperty_e property, IRendererPropertiesStatus2 status);
    }
}
