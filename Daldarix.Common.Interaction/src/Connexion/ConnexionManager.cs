using System;
using System.Reflection;
using _3Dconnexion;
using Daldarix.Common.Base.Collections;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Interaction.Connexion
{
    /// <summary>
    /// Connects the application to the 3D mouse driver: the driver's motion, view and action calls
    /// are raised as events, and the supported actions are offered to the driver. Without a driver
    /// or device no session opens and no event is raised.
    /// </summary>
    public class ConnexionManager : IConnexionManager, INavLibClient
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IntPtr session;

        public ConnexionManager()
        {
            var entryAssembly = Assembly.GetEntryAssembly();
            session = NavLib.Open(entryAssembly != null ? entryAssembly.GetName().Name : "Daldarix", this);
            if (session == IntPtr.Zero)
                logger.Info("No 3D mouse driver found");
        }

        public event EventHandler<ConnexionMotionEventArgs> ConnexionMotionEvent;
        public event EventHandler<ConnexionViewCommandEventArgs> ConnexionViewCommandEvent;
        public event EventHandler<ConnexionActionEventArgs> ConnexionActionEvent;

        /// <summary>
        /// The root becomes the action set, inner nodes its categories and leaves its actions.
        /// </summary>
        public void SetSupportedActions(ITreeNode<ConnexionActionEventArgs.ActionBase> actionTree)
        {
            if (session == IntPtr.Zero)
                return;

            NavLib.ExportActionSet(session, new ActionSet(actionTree.Data.Id, actionTree.Data.LocalizedLabel));
            ExportChildren(actionTree);
        }

        private void ExportChildren(ITreeNode<ConnexionActionEventArgs.ActionBase> parent)
        {
            foreach (var child in parent.GetChildren())
            {
                var leaf = child.Data as ConnexionActionEventArgs.ActionLeaf;
                if (leaf != null)
                {
                    NavLib.ExportAction(session, parent.Data.Id, new _3Dconnexion.Action(leaf.Id, leaf.LocalizedLabel, leaf.LocalizedDescription));
                    continue;
                }

                NavLib.ExportCategory(session, parent.Data.Id, new Category(child.Data.Id, child.Data.LocalizedLabel));
                ExportChildren(child);
            }
        }

        void INavLibClient.Motion(int tx, int ty, int tz, int rx, int ry, int rz, int period, bool motionStopped)
        {
            ConnexionMotionEvent?.Invoke(this, new ConnexionMotionEventArgs(new Int3(tx, ty, tz), new Int3(rx, ry, rz), period, motionStopped));
        }

        void INavLibClient.ViewCommand(string view)
        {
            ConnexionViewCommandEventArgs.ViewCommand command;
            if (Enum.TryParse(view, out command))
                ConnexionViewCommandEvent?.Invoke(this, new ConnexionViewCommandEventArgs(command));
        }

        void INavLibClient.ActionInvoked(string id)
        {
            ConnexionActionEvent?.Invoke(this, new ConnexionActionEventArgs(id));
        }
    }
}
