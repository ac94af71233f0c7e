namespace Daldarix.Raytrace.Neuray.Mapper.Interfaces
{
    using System.Reflection;

    /// <summary>
    /// The objects declared for one mapped data model.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface INodeMapData : INodeMapCommon
    {
    }
}
