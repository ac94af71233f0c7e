/*
 * Presents one project document file as a node tree. The root and Guid lookups are delegated to
 * the file's ProjectSubtree, while AddGuid is refused and NodeTable returns null. Find walks down
 * from a given node to a depth limit, collecting each node whose looked-up type matches the
 * requested type.
 */
using Daldarix.Common.Project.Nodes;
using System;
using System.Collections.Generic;

namespace Daldarix.Common.Project.Project
{
    /// <summary>
    /// In-memory representation of one encompass project document file.
    /// </summary>
    public class ProjectDocument : IProjectDocument, ISubtree, IGetNode
    {
        public ProjectDocumentFile ProjectDocumentFile { get; set; }

        public BaseNode RootNode
        {
            get { return this.ProjectDocumentFile.ProjectSubtree.RootNode; }
        }

        public NodeHashList NodeTable
        {
            // The NodeHashList should not be publically exposed for ProjectDocument
            get { return null; }
        }

        /// <summary>
        /// maxLevelsOfRecursion counts levels below root: 0 checks root alone and 1 adds its
        /// children. A negative value never reaches 0, so the whole tree is searched.
        /// </summary>
        public IList<TNode> Find<TNode>(BaseNode root, Type type, int maxLevelsOfRecursion) where TNode : BaseNode
        {
            List<TNode> foundNodes = new List<TNode>();
            this.FindRecursively(foundNodes, root, type, maxLevelsOfRecursion);
            return foundNodes;
        }

        private void FindRecursively<TNode>(ICollection<TNode> foundNodes, BaseNode root, Type type, int maxLevelsOfRecursion) where TNode : BaseNode
        {
            // type must be TNode or derive from it, so that every match can be cast to TNode;
            // otherwise the search throws on its first call.
            if (typeof(TNode).IsAssignableFrom(type) == false)
            {
                throw new ApplicationException("Types don't match");
            }

            // A null node, or one whose Guid this document cannot find, ends that branch quietly
            // instead of throwing.
            if (root == null)
            {
                return;
            }
            BaseNode foundRootNode = this.GetNode(root.Guid);
            if (foundRootNode == null)
            {
                return;
            }
            Type treeNodeType = foundRootNode.GetType();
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

        public void AddGuid(Guid guid, BaseNode baseNode)
        {
            throw new NotSupportedException();
        }

        public BaseNode GetNode(Guid guid)
        {
            return this.ProjectDocumentFile.ProjectSubtree.GetNode(guid);
        }
    }
}
