using System.Reflection;
using Daldarix.ObjectPanarchy.Panarchy;

namespace Daldarix.Common.Interfaces.Contexts
{
    /// <summary>
    /// Panarchy context of a view of a document.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IViewBaseContext : IHierarchicalContext
    {
    }
}
