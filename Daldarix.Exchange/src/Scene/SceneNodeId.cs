using System;
using System.Reflection;
using System.Runtime.Serialization;
using Daldarix.Exchange.Common.Types;

namespace Daldarix.Exchange.Scene
{
    /// <summary>
    /// Identifies a scene node by the file it came from and its path of node names from the root,
    /// so that data fetched for a node can be found again by id.
    /// </summary>
    [Serializable]
    [DataContract]
    [Obfuscation(Exclude = true)]
    public class SceneNodeId
    {
        public SceneNodeId(Uri uri, HierarchicalName name)
        {
            this.Uri = uri;
            this.Name = name;
        }

        /// <summary>
        /// Part of the identity: changing it while the id is a dictionary key loses the entry.
        /// </summary>
        [DataMember]
        public Uri Uri { get; set; }

        [DataMember]
        public HierarchicalName Name { get; private set; }

        /// <summary>
        /// For an instanced node, the id of the node it instances; otherwise null.
        /// </summary>
        [DataMember]
        public SceneNodeId InstanceSceneNodeId { get; set; }

        /// <summary>
        /// Set during import when a decal is mapped onto this node. Not part of the identity.
        /// </summary>
        [DataMember]
        public bool DecalPresent { get; set; }

        /// <summary>
        /// A root's name has a single element: the root node's own name.
        /// </summary>
        public bool IsRoot
        {
            get { return this.Name.Depth <= 1; }
        }

        /// <summary>
        /// The id of the parent: same Uri, last name element removed. Throws for a node whose name
        /// is empty.
        /// </summary>
        public SceneNodeId CreateParentId()
        {
            HierarchicalName parentName = this.Name.Clone();
            parentName.Pop();
            return new SceneNodeId(this.Uri, parentName);
        }

        /// <summary>
        /// Equal when Uri and Name are equal; InstanceSceneNodeId and DecalPresent are ignored.
        /// </summary>
        public override bool Equals(object obj)
        {
            SceneNodeId other = obj as SceneNodeId;
            if (other == null)
            {
                return false;
            }
            return Equals(this.Uri, other.Uri) && Equals(this.Name, other.Name);
        }

        public override int GetHashCode()
        {
            return (this.Uri == null ? 0 : this.Uri.GetHashCode()) ^ (this.Name == null ? 0 : this.Name.GetHashCode());
        }

        public override string ToString()
        {
            return string.Format("{0} ({1})", this.Name, this.Uri);
        }
    }
}
