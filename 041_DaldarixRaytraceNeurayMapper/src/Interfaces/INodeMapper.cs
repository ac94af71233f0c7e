namespace Daldarix.Raytrace.Neuray.Mapper.Interfaces
{
    using System.Reflection;

    /// <summary>
    /// A mapper of document nodes that can start and stop following them.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface INodeMapper : INodeMapCommon
    {
    }
}
