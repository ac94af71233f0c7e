/*
 * Carries event data naming a node to edit and whether the edit is interactive; both values are
 * fixed at construction.
 */
using Daldarix.Common.Project.Nodes;
using System;

namespace Daldarix.Common.Project.Project
{
    public class NodeEditEventArgs : EventArgs
    {
        public BaseNode EditNode { get; }

        public bool Interactively { get; }

        public NodeEditEventArgs(BaseNode editNode, bool interactively)
        {
            this.EditNode = editNode;
            this.Interactively = interactively;
        }
    }
}
