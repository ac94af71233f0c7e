using System.Reflection;
using Daldarix.ObjectPanarchy.Panarchy;

namespace Daldarix.Common.Interfaces.Contexts
{
    /// <summary>
    /// Panarchy context of an open document.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IDocumentBaseContext : IHierarchicalContext
    {
    }
}
