/*
 * Extends IKnobActor with running an action command named by a string id. It also exposes a tree
 * of the ConnexionActionEventArgs actions it supports.
 */
#region

using System.Reflection;
using Daldarix.Common.Base.Collections;
using Daldarix.Common.Interaction.Connexion;
// ReSharper restore RedundantUsingDirective

#endregion

namespace Daldarix.LorbeTra.Manipulate.Interfaces
{
    [Obfuscation(Exclude = true)]
    public interface IKnobActionActor : IKnobActor
    {
        bool ExecuteActionCommand(string id);

        ITreeNode<ConnexionActionEventArgs.ActionBase> SupportedActions { get; }
    }
}
