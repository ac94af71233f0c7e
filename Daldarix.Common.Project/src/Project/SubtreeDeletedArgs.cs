/*
 * Carries event data for a deleted subtree: the removed subtree and the node it hung under, both
 * fixed at construction.
 */
using Daldarix.Common.Project.Nodes;
using System;

namespace Daldarix.Common.Project.Project
{
    public class SubtreeDeletedArgs : EventArgs
    {
        public ISubtree DeletedSubtree { get; }

        public BaseNode ParentNode { get; }

        public SubtreeDeletedArgs( ISubtree deletedSubtree, BaseNode parentNode)
        {
            this.DeletedSubtree = deletedSubtree;
            this.ParentNode = parentNode;
        }
    }
}
