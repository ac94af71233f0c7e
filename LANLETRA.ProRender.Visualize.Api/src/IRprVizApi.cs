namespace LANLETRA.ProRender.Visualize.Api
{
    /// <summary>
    /// Marks the ProRender rendering interface, so callers can tell it from the other renderers.
    /// </summary>
    public interface IRprVizApi
    {
    }
}
