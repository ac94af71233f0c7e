namespace Daldarix.Raytrace.Neuray.Mapper.Interfaces
{
    using System.Reflection;
    using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;

    /// <summary>
    /// The instances and decals mapped into each instance container of the document.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface INeuraySceneContents : ISceneContents
    {
    }
}
