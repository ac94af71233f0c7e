/*
 * Carries event data for a node whose dependencies changed: the node, through NodeEventArgs, and
 * the dependency lists before and after the change.
 */
using Daldarix.Common.Project.Nodes;
using System.Collections.Generic;

namespace Daldarix.Common.Project.Project
{
    public class NodeDependenciesChangedArgs : NodeEventArgs
    {
        public IList<BaseNode> PreviousDependencies { get; }

        public IList<BaseNode> CurrentDependencies { get; }

        /// <summary>
        /// Both lists are kept by reference, not copied.
        /// </summary>
        public NodeDependenciesChangedArgs(BaseNode node, IList<BaseNode> previousDependencies, IList<BaseNode> currentDependencies) : base(node)
        {
            this.PreviousDependencies = previousDependencies;
            this.CurrentDependencies = currentDependencies;
        }
    }
}
