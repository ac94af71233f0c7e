using System.Reflection;
using Daldarix.ObjectPanarchy.Panarchy;

namespace Daldarix.Common.Interfaces.Contexts
{
    /// <summary>
    /// Panarchy context of the main window and its documents.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IShellBaseContext : IHierarchicalContext
    {
    }
}
