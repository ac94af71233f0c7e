#region

using System.Reflection;
using System.Windows.Input;
// ReSharper restore RedundantUsingDirective

#endregion

// ReSharper restore StringLiteralTypo

namespace Daldarix.LorbeTra.Manipulate.Interfaces
{
    /// <summary>
    /// Keeps at most one key actor per priority, keyed by the integer passed in.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IKeyActorManager
    {
        /// <summary>
        /// Setting an actor at a priority that is already in use takes that slot.
        /// </summary>
        void SetKeyActor(int priority, IKeyActor actor);
        /// <summary>
        /// Removes by priority alone, so the caller needs the same priority value it used when
        /// setting the actor.
        /// </summary>
        void RemoveKeyActor(int priority);

        // All the Key Up/Down actor code was originally in View3dControl,
        // but it didn`t seem to belong there.  I extracted it from there
        // and built a manager interface to the actors.

        bool OnKeyDown(KeyEventArgs eventArgs);
        bool OnKeyUp(KeyEventArgs eventArgs);
    }
}
