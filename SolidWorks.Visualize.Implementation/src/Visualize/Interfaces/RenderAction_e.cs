namespace SolidWorks.Visualize.Interfaces
{
    /// <summary>
    /// What the caller asks of a running render.
    /// </summary>
    public enum RenderAction_e
    {
        eRenderAction_Stop,
        eRenderAction_StopAndSave
    }
}
