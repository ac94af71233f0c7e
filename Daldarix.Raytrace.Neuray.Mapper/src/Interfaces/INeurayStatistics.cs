namespace Daldarix.Raytrace.Neuray.Mapper.Interfaces
{
    using System.Reflection;
    using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;

    /// <summary>
    /// Frame counts, timings and status of the renderer.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface INeurayStatistics : IStatistics
    {
    }
}
