/*
 * Declares events for tree changes: two subtree-insertion events, subtree deletion before and
 * after, node modification before and after, and changes to a node's forward dependencies.
 */
using System;
using Daldarix.Common.Project.Nodes;

namespace Daldarix.Common.Project.Project
{
    public interface INodeEvents
    {
        event EventHandler<NodeEventArgs> SubtreeInsertedFirst;
        event EventHandler<NodeEventArgs> SubtreeInserted;
	    event EventHandler<NodeEventArgs> SubtreeDeleting;
	    event EventHandler<SubtreeDeletedArgs> SubtreeDeleted;
        event EventHandler<NodeEventArgs> NodeModifying;
        event EventHandler<NodeModifiedArgs> NodeModified;
		event EventHandler<NodeDependenciesChangedArgs> NodeForwardDependenciesModified;
    }
}
