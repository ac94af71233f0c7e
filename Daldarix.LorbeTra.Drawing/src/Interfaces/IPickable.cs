using System.Reflection;

namespace Daldarix.LorbeTra.Drawing.Interfaces
{
    /// <summary>
    /// Marks an object that a drawable carries so that a pick of the drawable hands it back.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IPickable
    {
    }
}
