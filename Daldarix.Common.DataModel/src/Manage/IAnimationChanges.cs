using System.Reflection;

namespace Daldarix.Common.DataModel.Manage
{
    /// <summary>
    /// The change events of the animation copy of the document.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IAnimationChanges : IChanges
    {
    }
}
