using Daldarix.Common.Interfaces.Asset;

namespace Daldarix.Common.Project.Versioning
{
    /// <summary>
    /// Brings a hot-key profile of an older version up to the current one.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public interface IHotKeyVersioningManager : IVersioningManager
    {
    }
}
