namespace Daldarix.Raytrace.Neuray.Mapper.Interfaces
{
    using System.Reflection;

    /// <summary>
    /// An updater that keeps its declared objects in line with its data model while mapping.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface INodeMapUpdater : INodeMapper
    {
    }
}
