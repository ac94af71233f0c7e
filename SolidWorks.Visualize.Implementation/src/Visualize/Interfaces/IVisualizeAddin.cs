namespace SolidWorks.Visualize.Interfaces
{
    /// <summary>
    /// The add-in as its clients get it from the host: it hands out the add-in manager.
    /// </summary>
    public interface IVisualizeAddin
    {
        IVisualizeAddinManager GetAddinManager();
    }
}
