#region

using System.Reflection;
// ReSharper restore RedundantUsingDirective

#endregion

namespace Daldarix.LorbeTra.Manipulate.Interfaces
{
    /// <summary>
    /// An actor driven by the knob (3D mouse).
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IKnobActor
    {
    }
}
