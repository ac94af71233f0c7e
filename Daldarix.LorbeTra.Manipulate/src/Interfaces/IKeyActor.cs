#region

using System.Windows.Input;
// ReSharper restore RedundantUsingDirective

#endregion

// ReSharper restore StringLiteralTypo

namespace Daldarix.LorbeTra.Manipulate.Interfaces
{
    /// <summary>
    /// Receives keyboard events on behalf of the view. The return value reports whether this actor
    /// handled the key.
    /// </summary>
    public interface IKeyActor
    {
        // All the Key Up/Down actor code originally was in View3dControl,
        // but it didn`t seem to belong there.  I extracted it from there
        // and built a manager interface to the actors.

        bool KeyDown(KeyEventArgs eventArgs);
        /// <summary>
        /// Key up is routed separately from key down, so an actor that reacts to both has to handle
        /// each one.
        /// </summary>
        bool KeyUp(KeyEventArgs eventArgs);
    }
}
