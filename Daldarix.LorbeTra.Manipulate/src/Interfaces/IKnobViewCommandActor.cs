/*
 * Extends IKnobActor with one method that receives a ConnexionViewCommandEventArgs view command
 * and returns a bool.
 */
#region

using System.Reflection;
using Daldarix.Common.Interaction.Connexion;
// ReSharper restore RedundantUsingDirective

#endregion

namespace Daldarix.LorbeTra.Manipulate.Interfaces
{
    [Obfuscation(Exclude = true)]
    public interface IKnobViewCommandActor : IKnobActor
    {
        bool ExecuteViewCommand(ConnexionViewCommandEventArgs.ViewCommand command);
    }
}
