namespace SolidWorks.Visualize.Interfaces
{
    /// <summary>
    /// The add-in manager with the render whose handler is passed as an object.
    /// </summary>
    public interface IVisualizeAddinManager2 : IVisualizeAddinManager
    {
        bool StartRender2(object renderNotificationHandler);
    }
}
