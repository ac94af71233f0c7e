using Daldarix.Raytrace.Neuray.Mapper.Interfaces;
using Daldarix.Raytrace.RendererApi.Mapper.Mappers;

namespace Daldarix.Raytrace.Neuray.Mapper.Mappers
{
    /// <summary>
    /// The instances and decals mapped into each instance container, kept as the renderer-api mapper keeps them.
    /// </summary>
    public class NeuraySceneContents : SceneContents, INeuraySceneContents
    {
    }
}
