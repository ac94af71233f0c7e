/*
 * Base event data that carries a single node, fixed at construction and exposed read-only;
 * NodeDependenciesChangedArgs builds on it.
 */
using Daldarix.Common.Project.Nodes;
using System;
using System.Runtime.Serialization.Formatters;

namespace Daldarix.Common.Project.Project
{
    public class NodeEventArgs : EventArgs
    {
        public NodeEventArgs(BaseNode node)
        {
            this.node = node;
        }

        public BaseNode Node
        {
            get { return this.node; }
        }

        #region Attributes

        private readonly BaseNode node;

        #endregion Attributes
    }
}
