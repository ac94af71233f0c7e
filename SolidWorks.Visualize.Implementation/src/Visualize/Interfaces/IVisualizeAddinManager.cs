namespace SolidWorks.Visualize.Interfaces
{
    /// <summary>
    /// The add-in's services on the host's active document: save it as a project, render it with the
    /// offline renderer, or open the application.
    /// </summary>
    public interface IVisualizeAddinManager
    {
        IRenderOptions RenderOptions { get; }
        bool Render();
        bool StartRender(IRenderNotificationHandler renderNotificationHandler);
        void Save(string filename);
        void SaveWithPartGrouping(string filename, PartGroupingMode_e partGroupingMode);
        void LaunchVisualize(string filename = null);
    }
}
