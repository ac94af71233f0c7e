using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using Daldarix.Exchange.Common.Types;

namespace Daldarix.Exchange.Scene
{
    /// <summary>
    /// One node of the tree an importer or scene provider hands out. The node's data is fetched
    /// separately by its NodeId; InternalData is free for the provider's own bookkeeping.
    /// </summary>
    [DataContract(IsReference = true)]
    [Obfuscation(Exclude = true)]
    public class SceneNode
    {
        private SceneNode(string name, SceneNodeId nodeId, SceneNode parent)
        {
            this.Name = name;
            this.NodeId = nodeId;
            this.Parent = parent;
            this.Children = new List<SceneNode>();
        }

        [DataMember]
        public string Name { get; private set; }

        [DataMember]
        public SceneNodeId NodeId { get; private set; }

        [DataMember]
        public SceneNode Parent { get; private set; }

        [DataMember]
        public List<SceneNode> Children { get; private set; }

        /// <summary>
        /// Anything the provider needs to find the node's data again. Only values the data
        /// contract serializer knows survive a trip to a remote importer.
        /// </summary>
        [DataMember]
        public object InternalData { get; set; }

        /// <summary>
        /// Creates a root named after the file the uri points to, for example "robot.obj".
        /// </summary>
        public static SceneNode CreateRootNode(Uri uri)
        {
            string name = uri.IsFile ? Path.GetFileName(uri.LocalPath) : Uri.UnescapeDataString(uri.Segments[uri.Segments.Length - 1]);
            HierarchicalName hierarchicalName = new HierarchicalName(null, HierarchicalName.DefaultSeparator);
            hierarchicalName.Push(name);
            return new SceneNode(name, new SceneNodeId(uri, hierarchicalName), null);
        }

        /// <summary>
        /// Creates a child and adds it to the parent. Its id takes the parent's Uri and the
        /// parent's name with this name pushed on. A null parent creates a root without a Uri.
        /// </summary>
        public static SceneNode CreateNode(string name, SceneNode parent)
        {
            HierarchicalName hierarchicalName = parent == null ? new HierarchicalName(null, HierarchicalName.DefaultSeparator) : parent.NodeId.Name.Clone();
            hierarchicalName.Push(name);
            SceneNode node = new SceneNode(name, new SceneNodeId(parent == null ? null : parent.NodeId.Uri, hierarchicalName), parent);
            if (parent != null)
            {
                parent.Children.Add(node);
            }
            return node;
        }

        /// <summary>
        /// All nodes below this one, not counting this node.
        /// </summary>
        public int GetDescendantCount()
        {
            int count = 0;
            foreach (SceneNode child in this.Children)
            {
                count += 1 + child.GetDescendantCount();
            }
            return count;
        }

        public override string ToString()
        {
            return this.NodeId.ToString();
        }
    }
}
