#region

using System.Reflection;
// ReSharper restore RedundantUsingDirective

#endregion

namespace Daldarix.LorbeTra.Manipulate.Interfaces
{
    /// <summary>
    /// Hands the knob's motion, view-command and action events to the knob actors.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IKnobActorManager
    {
    }
}
