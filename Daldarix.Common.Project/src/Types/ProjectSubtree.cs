/*
 * Holds one tree of nodes together with a Guid-to-node table, and writes the tree as nested
 * TreeNode XML elements. The tree is linked through each node's ChildNodes and ParentNode, while
 * the table answers Guid lookups. AddChild and ReadXml update both so that they stay in step, and
 * ValidateRecursively checks that every node is in the table and that each child points back to
 * its parent.
 */
using Daldarix.Common.Project.Nodes;
using Daldarix.Common.Project.Project;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Daldarix.Common.Project.Types
{
    [Serializable]
    [XmlRoot("ProjectSubtree")]
    [Obfuscation(Exclude = true)]
    public class ProjectSubtree : ISubtree, IGetNode, IXmlSerializable
    {
        public ProjectSubtree()
        {
            this.rootNode = null;
            this.nodeTable = new NodeHashList();
        }

        /// <summary>
        /// Copies the given table into a new NodeHashList, so later additions here leave the
        /// caller's table unchanged; the nodes themselves are shared.
        /// </summary>
        public ProjectSubtree(BaseNode rootNode, NodeHashList nodeTable)
        {
            this.rootNode = rootNode;
            this.nodeTable = new NodeHashList();
            foreach (Guid guid in nodeTable.Keys)
            {
                this.nodeTable.Add(guid, nodeTable[guid]);
            }
        }

        /// <summary>
        /// Unlike the overload above, this one keeps the caller's table object, so later additions
        /// on either side show up in both.
        /// </summary>
        public ProjectSubtree(NodeHashList nodeTable, BaseNode rootNode)
        {
            this.rootNode = rootNode;
            this.nodeTable = nodeTable;
        }
        /// <summary>
        /// Starts a subtree from a detached node. A node that still has a parent throws, and null
        /// gives an empty subtree with no root.
        /// </summary>
        public ProjectSubtree(BaseNode baseNode)
        {
            this.nodeTable = new NodeHashList();
            if (baseNode == null)
            {
                this.rootNode = null;
                return;
            }

            if (baseNode.ParentNode != null)
            {
                throw new ApplicationException("Trying to create a subtree with a node that already has a parent");
            }
            baseNode.ParentNode = null;
            this.rootNode = baseNode;
            this.nodeTable.Add(baseNode.Guid, baseNode);
        }

        public BaseNode RootNode
        {
            get { return this.rootNode; }
        }

        [XmlIgnore]
        public NodeHashList NodeTable
        {
            get { return this.nodeTable; }
        }

        /// <summary>
        /// Returns null rather than throwing for an unknown Guid.
        /// </summary>
        public BaseNode GetNode(Guid guid)
        {
            if (this.nodeTable.ContainsKey(guid) == false)
            {
                return null;
            }
            return this.nodeTable[guid];
        }

        public void AddGuid(Guid guid, BaseNode baseNode)
        {
            this.nodeTable.Add(guid, baseNode);
        }

        private void RemoveGuid(Guid guid)
        {
            this.nodeTable.Remove(guid);
        }

        /// <summary>
        /// Points an existing Guid at a different node; a Guid that is not yet present is simply
        /// added.
        /// </summary>
        internal void ReplaceGuid(Guid guid, BaseNode newBaseNode)
        {
            this.nodeTable.Remove(guid);
            this.nodeTable.Add(guid, newBaseNode);
        }

        /// <summary>
        /// Throws at the first node missing from the table, or at the first child whose ParentNode
        /// is not the node that lists it.
        /// </summary>
        private void ValidateRecursively(BaseNode baseNode)
        {
            if (this.nodeTable.ContainsKey(baseNode.Guid) == false)
            {
                throw new ApplicationException("Subtree Validation failed - NodeTable doesn't contain BaseNode");
            }
            foreach (BaseNode childNode in baseNode.ChildNodes)
            {
                if (childNode.ParentNode != baseNode)
                {
                    throw new ApplicationException("Subtree Validation failed - Parent doesn't point to our parent BaseNode");
                }
                ValidateRecursively(childNode);
            }
        }

        /// <summary>
        /// Adds the given child node to the given parent in this entire subtree
        /// </summary>
        /// <param name="parentNode">Parent node in subtree or null for ROOT node (NOTE - root node may only be set once!)</param>
        /// <param name="baseNode">New child node to be added to parent node</param>
        public void AddChild(BaseNode parentNode, BaseNode baseNode)
        {
            // A null parent sets the root, which is allowed only while the subtree has none. The
            // new root loses any children it had, so its old descendants are not carried in.
            if (parentNode == null)
            {
                if (this.rootNode != null)
                {
                    throw new ApplicationException("Can't change root of Subtree");
                }
                rootNode = baseNode;
                baseNode.ChildNodes.Clear();
                AddGuid(baseNode.Guid, baseNode);
                return;
            }
            // A node that has children is refused under a parent, so whole branches cannot be
            // attached in one call.
            if (baseNode.ChildNodes.Count > 0)
            {
                throw new ApplicationException();
            }
            // A Guid that is already in the table is skipped silently, so adding the same node
            // twice changes nothing.
            if (!this.nodeTable.ContainsKey(baseNode.Guid))
            {
                parentNode.AddChild(baseNode);
                AddGuid(baseNode.Guid, baseNode);
            }
        }

        /// <summary>
        /// Uses the same depth rule as ProjectDocument.Find: 0 checks only root, and a negative
        /// limit walks the whole tree.
        /// </summary>
        public IList<TNode> Find<TNode>(BaseNode root, Type type, int maxLevelsOfRecursion) where TNode : BaseNode
        {
            List<TNode> foundNodes = new List<TNode>();
            this.FindRecursively(foundNodes, root, type, maxLevelsOfRecursion);
            return foundNodes;
        }

        private void FindRecursively<TNode>(ICollection<TNode> foundNodes, BaseNode root, Type type, int maxLevelsOfRecursion) where TNode : BaseNode
        {
            if (typeof(TNode).IsAssignableFrom(type) == false)
            {
                throw new ApplicationException("Types don't match");
            }
            // root must be non-null and present in the table; otherwise this line throws
            // NullReferenceException.
            Type treeNodeType = this.GetNode(root.Guid).GetType();
            if (type.IsAssignableFrom(treeNodeType))
            {
                foundNodes.Add((TNode)root);
            }

            if (maxLevelsOfRecursion == 0)
            {
                return;
            }
            foreach (BaseNode childNode in root.ChildNodes)
            {
                this.FindRecursively(foundNodes, childNode, type, maxLevelsOfRecursion - 1);
            }
        }

        //
        // IXmlSerializable Members
        //
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// An empty subtree writes nothing inside the outer element, and ReadXml reads that back as
        /// no root.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            if (this.rootNode != null)
            {
                WriteXmlRecursively(this.rootNode, BaseNodeSerializer, writer);
            }
        }

        /// <summary>
        /// Each node becomes a TreeNode element that holds its serialized data first and then one
        /// nested TreeNode per child, in ChildNodes order. ReadXmlRecursively relies on that order.
        /// </summary>
        public void WriteXmlRecursively(BaseNode node, XmlSerializer serializer, XmlWriter writer)
        {
            writer.WriteStartElement(XmlTreeNode);
            serializer.Serialize(writer, node);
            foreach (BaseNode childNode in node.ChildNodes)
            {
                WriteXmlRecursively(childNode, serializer, writer);
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Expects at most one root TreeNode inside the outer element; an empty outer element
        /// leaves the subtree without a root.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            // IsEmptyElement must be read before ReadStartElement moves past the element, because
            // an empty outer element has no end tag to consume.
            reader.MoveToContent();
            bool isEmptyElement = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (isEmptyElement)
            {
                return;
            }
            if (reader.IsStartElement(XmlTreeNode))
            {
                this.rootNode = ReadXmlRecursively(null, BaseNodeSerializer, reader);
            }
            reader.ReadEndElement();
        }

        /// <summary>
        /// Consumes one TreeNode element. It deserializes the node, links it under the parent
        /// (there is none for the root), enters it in the table, and then reads nested TreeNode
        /// children until the end tag. A repeated Guid makes the table's Add throw.
        /// </summary>
        public BaseNode ReadXmlRecursively(BaseNode parentTreeNode, XmlSerializer serializer, XmlReader reader)
        {
            reader.ReadStartElement(XmlTreeNode);

            BaseNode newTreeNode = serializer.Deserialize(reader) as BaseNode;
            if (parentTreeNode != null)
            {
                parentTreeNode.AddChild(newTreeNode);
            }
            this.nodeTable.Add(newTreeNode.Guid, newTreeNode);

            while (reader.IsStartElement(XmlTreeNode))
            {
                ReadXmlRecursively(newTreeNode, serializer, reader);
            }

            reader.ReadEndElement();

            return newTreeNode;
        }

        #region Attributes

        private const string XmlTreeNode = "TreeNode";
        /// <summary>
        /// One serializer built for BaseNode is shared by every read and write, since creating an
        /// XmlSerializer is costly.
        /// </summary>
        private static readonly XmlSerializer BaseNodeSerializer = new XmlSerializer(typeof(BaseNode));

        [XmlElement("TreeNode")]
        private BaseNode rootNode;
        [XmlIgnore]
        private readonly NodeHashList nodeTable;

        #endregion Attributes
    }
}
