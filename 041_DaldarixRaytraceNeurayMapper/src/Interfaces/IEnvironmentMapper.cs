namespace Daldarix.Raytrace.Neuray.Mapper.Interfaces
{
    using System.Reflection;

    /// <summary>
    /// Maps the current background, backplate and ground of a view into the scene environment.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IEnvironmentMapper : INodeMapper
    {
    }
}
