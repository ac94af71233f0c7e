using System.Reflection;

namespace Daldarix.Raytrace.Neuray.Mapper.Interfaces
{
    /// <summary>
    /// Interface for generating unique names.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IUniqueNamer
    {
        /// <summary>
        /// Returns a unique name.
        /// </summary>
        /// <param name="name">Name to make unique.</param>
        /// <returns>Unique name.</returns>
        string MakeUnique(string name);
    }
}
