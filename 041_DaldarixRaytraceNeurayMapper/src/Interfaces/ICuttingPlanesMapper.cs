namespace Daldarix.Raytrace.Neuray.Mapper.Interfaces
{
    using System.Reflection;

    /// <summary>
    /// Maps the cutting planes of a view into the scene.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface ICuttingPlanesMapper : INodeMapper
    {
    }
}
