/*
 * Maps node Guids to nodes in a Dictionary that supports binary serialization and shallow cloning.
 */
using Daldarix.Common.Project.Nodes;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Daldarix.Common.Project.Project
{
    [Serializable]
    public class NodeHashList : Dictionary<Guid, BaseNode>, ICloneable
    {
        public NodeHashList()
        {
        }

        /// <summary>
        /// This constructor lets binary deserialization rebuild the dictionary contents.
        /// </summary>
        protected NodeHashList(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Copies the Guid-to-node pairs into a new list; the nodes themselves are shared, not
        /// cloned.
        /// </summary>
        public object Clone()
        {
            NodeHashList clone = new NodeHashList();
            foreach (Guid guid in this.Keys)
            {
                clone.Add(guid, this[guid]);
            }
            return clone;
        }
    }
}
