/*
 * Carries event data for a node modification: the node, whether the change was made interactively,
 * and whether it is permanent. All three are fixed at construction and read-only afterwards.
 */
using Daldarix.Common.Project.Nodes;
using System;

namespace Daldarix.Common.Project.Project
{
    public class NodeModifiedArgs : EventArgs
    {
        public NodeModifiedArgs(BaseNode node, bool interactively, bool permanently)
        {
            this.node = node;
            this.interactively = interactively;
            this.permanently = permanently;
        }

        public BaseNode Node
        {
            get { return this.node; }
        }

        public bool Interactively
        {
            get { return this.interactively; }
        }

        public bool Permanently
        {
            get { return this.permanently; }
        }

        #region Attributes

        /// <summary>
        /// The fields are readonly, so handlers cannot alter what other handlers of the same event
        /// see.
        /// </summary>
        private readonly BaseNode node;
        private readonly bool interactively;
        private readonly bool permanently;

        #endregion Attributes
    }
}
