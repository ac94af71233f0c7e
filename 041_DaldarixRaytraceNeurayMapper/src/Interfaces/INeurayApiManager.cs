namespace Daldarix.Raytrace.Neuray.Mapper.Interfaces
{
    using System.Reflection;

    /// <summary>
    /// Chooses, starts and shuts down the renderer api.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface INeurayApiManager : INeurayProvider
    {
    }
}
