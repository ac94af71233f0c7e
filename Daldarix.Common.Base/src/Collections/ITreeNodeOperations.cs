/*
 * Searches and flattens trees of ITreeNode and ITreeNode<T> nodes by walking them recursively in
 * pre-order through GetChildren. FindNode and FindNodes both drive one recursive helper that
 * appends matches to a list the caller creates. FindNode tells the helper to stop at the first
 * match and returns that node or null, while FindNodes collects every match. The flattening
 * methods append each node and then its descendants to a list, either a new one or one the caller
 * supplies.
 */
using System;
using System.Collections.Generic;

namespace Daldarix.Common.Base.Collections
{
	public static class ITreeNodeOperations
    {
        // methods
        public static ITreeNode<T> FindNode<T>(
            this ITreeNode<T> rootTreeNode, Predicate<T> predicate)
        {
            List<ITreeNode<T>> foundNodes = new List<ITreeNode<T>>();
            // Passing true makes the helper stop after the first match, so the list holds at most
            // one node and it is the first match in pre-order.
            FindNodesInternal(foundNodes, rootTreeNode, predicate, true);
            if (foundNodes.Count > 0)
            {
                return foundNodes[0];
            }
            else
            {
                return null;
            }
        }

        public static IList<ITreeNode<T>> FindNodes<T>(
            ITreeNode<T> rootTreeNode, Predicate<T> predicate)
        {
            List<ITreeNode<T>> foundNodes = new List<ITreeNode<T>>();
            // Passing false visits the whole subtree, so the result holds every matching node in
            // pre-order and is empty when nothing matches.
            FindNodesInternal(foundNodes, rootTreeNode, predicate, false);
            return foundNodes;
        }

        /// <summary>
        /// Returns true only when quitWhenFound is set and a match has been added. Otherwise it
        /// returns false, even after adding matches.
        /// </summary>
        private static bool FindNodesInternal<T>(IList<ITreeNode<T>> foundNodes, ITreeNode<T> treeNode,
            Predicate<T> predicate, bool quitWhenFound)
        {
            // Tests the node before its children, so a matching parent is found before any
            // matching descendant.
            if (predicate(treeNode.Data))
            {
                foundNodes.Add(treeNode);
                if (quitWhenFound)
                {
                    return true;
                }
            }

            foreach (ITreeNode<T> child in treeNode.GetChildren())
            {
                // A true result means a match was found with quitWhenFound set. Returning true
                // here stops the search in every enclosing call.
                if (FindNodesInternal(foundNodes, child, predicate, quitWhenFound))
                {
                    if (quitWhenFound)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Flattens the subtree in pre-order, starting with rootNode itself. Recursion depth equals
        /// the depth of the tree.
        /// </summary>
        public static IList<ITreeNode> ConvertSubtreeToList(ITreeNode rootNode)
        {
            List<ITreeNode> treeNodeList = new List<ITreeNode>();

            AddNodeAndDescendantsToList(rootNode, treeNodeList);

            return treeNodeList;
        }

        public static IList<ITreeNode<T>> ConvertSubtreeToList<T>(ITreeNode<T> rootNode)
        {
            List<ITreeNode<T>> treeNodeList = new List<ITreeNode<T>>();

            AddNodeAndDescendantsToList(rootNode, treeNodeList);

            return treeNodeList;
        }

        /// <summary>
        /// Appends to whatever the caller's list already holds, so several subtrees can be gathered
        /// into one list in the order of the calls.
        /// </summary>
        public static void AddNodeAndDescendantsToList
            (ITreeNode treeNode, IList<ITreeNode> treeNodeList)
        {
            treeNodeList.Add(treeNode);

            foreach (ITreeNode child in treeNode.GetChildren())
            {
                AddNodeAndDescendantsToList(child, treeNodeList);
            }
        }

        /// <summary>
        /// Same pre-order walk as the non-generic overload, over typed nodes and a typed list.
        /// </summary>
        public static void AddNodeAndDescendantsToList<T>
            (ITreeNode<T> treeNode, IList<ITreeNode<T>> treeNodeList)
        {
            treeNodeList.Add(treeNode);

            foreach (ITreeNode<T> child in treeNode.GetChildren())
            {
                AddNodeAndDescendantsToList(child, treeNodeList);
            }
        }
    }
}
