using Daldarix.Raytrace.Neuray.Mapper.Interfaces;
using Daldarix.Raytrace.RendererApi.Mapper.Mappers;

namespace Daldarix.Raytrace.Neuray.Mapper.Mappers
{
    /// <summary>
    /// The renderer's frame counts, timings and status, kept as the renderer-api mapper keeps them.
    /// </summary>
    public class NeurayStatistics : Statistics, INeurayStatistics
    {
    }
}
