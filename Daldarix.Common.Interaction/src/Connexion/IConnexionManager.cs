/*
 * Declares a component that raises motion, view-command and action events, each with its own
 * argument type, and is told which actions it supports.
 */
using System;
using System.Reflection;
using Daldarix.Common.Base.Collections;
using Daldarix.Common.Interaction.WPF;

namespace Daldarix.Common.Interaction.Connexion
{
    /// <summary>Field inspection: obfuscation ignore list item</summary>
    [Obfuscation(Exclude = true)]
    public interface IConnexionManager
    {
        event EventHandler<ConnexionMotionEventArgs> ConnexionMotionEvent;
        event EventHandler<ConnexionViewCommandEventArgs> ConnexionViewCommandEvent;
        event EventHandler<ConnexionActionEventArgs> ConnexionActionEvent;
        /// <summary>
        /// Actions arrive as a tree of ActionBase nodes.
        /// </summary>
        void SetSupportedActions(ITreeNode<ConnexionActionEventArgs.ActionBase> actionTree);
    }
}
