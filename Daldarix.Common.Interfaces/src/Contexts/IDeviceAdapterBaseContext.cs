using System.Reflection;
using Daldarix.ObjectPanarchy.Panarchy;

namespace Daldarix.Common.Interfaces.Contexts
{
    /// <summary>
    /// Panarchy context of a graphics device adapter.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IDeviceAdapterBaseContext : IHierarchicalContext
    {
    }
}
