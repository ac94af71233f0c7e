using System.Reflection;
using Daldarix.ObjectPanarchy.Panarchy;

namespace Daldarix.Common.Interfaces.Contexts
{
    /// <summary>
    /// Panarchy context of a scratch document, one that is never shown.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IScratchDocumentBaseContext : IHierarchicalContext
    {
    }
}
