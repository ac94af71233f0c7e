using Daldarix.Common.Interfaces.Asset;

namespace Daldarix.Common.Project.Project
{
    /// <summary>
    /// Brings a Project.xml of an older version up to the current one.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public interface IProjectVersioningManager : IVersioningManager
    {
    }
}
