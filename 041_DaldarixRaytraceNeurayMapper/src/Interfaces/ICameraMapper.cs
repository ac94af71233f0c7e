namespace Daldarix.Raytrace.Neuray.Mapper.Interfaces
{
    using System.Reflection;

    /// <summary>
    /// Maps the current camera of a view into the scene camera.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface ICameraMapper : INodeMapper
    {
    }
}
