using System.Reflection;
using Daldarix.ObjectPanarchy.Panarchy;

namespace Daldarix.Common.Interfaces.Contexts
{
    /// <summary>
    /// Panarchy context of the application start-up services.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IBootstrapBaseContext : IHierarchicalContext
    {
    }
}
