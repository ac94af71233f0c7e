namespace Daldarix.Common.Interfaces.RenderOutputSettings
{
    /// <summary>
    /// One part of the <see cref="IRenderOutputSettings"/>, reached through GetSubSettings.
    /// </summary>
    public interface IRenderOutputSubSettings
    {
    }
}
