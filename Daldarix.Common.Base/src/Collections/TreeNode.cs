/*
 * A tree node holding a data item, a parent link, and an ordered child list paired with a HashSet
 * for fast membership tests. Parent and the child methods keep both sides of each link consistent:
 * setting Parent detaches the node from its old parent and attaches it to the new one, and
 * AddChild and RemoveChild update Parent in turn. The equality and ContainsChild checks end this
 * mutual calling after one round.
 */
using System;
using System.Collections.Generic;

namespace Daldarix.Common.Base.Collections
{
    [Serializable()]
    public class TreeNode<T> : ITreeNode<T>
    {
        private T data;
        private ITreeNode<T> parent;
        /// <summary>
        /// Both collections are created together on the first AddChild and stay null until then,
        /// which is why readers check children for null.
        /// </summary>
        private List<ITreeNode<T>> children;
        private HashSet<ITreeNode<T>> childrenLookup;

        public TreeNode()
        {
        }

        public TreeNode(T data)
        {
            this.data = data;
        }

        public T Data
        {
            get { return data; }
            set { data = value; }
        }

        public ITreeNode<T> Parent
        {
            get { return parent; }
            set 
            {
                // This early exit ends the recursion: AddChild sets childNode.Parent = this, which
                // arrives here with parent already equal to value.
                if (parent == value)
                    return;

                if (parent != null && parent.ContainsChild(this))
                    parent.RemoveChild(this);

                parent = value;

                if (parent != null && !parent.ContainsChild(this))
                    parent.AddChild(this);
            }
        }

        public int ChildCount
        {
            get
            {
                if (children == null)
                    return 0;

                return children.Count;
            }
        }

        /// <summary>
        /// Returns a copy, so callers cannot change the child list except through AddChild and
        /// RemoveChild.
        /// </summary>
        public IList<ITreeNode<T>> GetChildren()
        {
            List<ITreeNode<T>> childList = new List<ITreeNode<T>>();

            if(children != null)
                foreach (ITreeNode<T> child in children)
                    childList.Add(child);

            return childList;
        }

        /// <summary>
        /// Expects 0 &lt;= index &lt; ChildCount, with at least one child already added.
        /// </summary>
        public ITreeNode<T> GetChild(int index)
        {
            return children[index];
        }

        public void AddChild(ITreeNode<T> childNode)
        {
            if (children == null) 
            {
                children = new List<ITreeNode<T>>();
                childrenLookup = new HashSet<ITreeNode<T>>();
            }

            children.Add(childNode);
            childrenLookup.Add(childNode);
            // Setting Parent removes the node from any previous parent; the setter's ContainsChild
            // check then finds it already listed here and skips a second add.
            childNode.Parent = this;
        }

        public ITreeNode<T> AddChild(T childData)
        {
            TreeNode<T> childNode = new TreeNode<T>(childData);

            AddChild(childNode);

            return childNode;
        }

        public void RemoveChild(ITreeNode<T> childNode)
        {
            if(children == null || !childrenLookup.Contains(childNode))
                throw new ApplicationException("Cannot locate child to remove.");

            if (childrenLookup.Contains(childNode))
            {
                children.Remove(childNode);
                childrenLookup.Remove(childNode);
            }

            // Because the child was removed first, the setter finds it no longer listed and only
            // clears the link.
            childNode.Parent = null;
        }

        public bool ContainsChild(ITreeNode<T> childNode)
        {
            if (children == null)
                return false;

            return childrenLookup.Contains(childNode);
        }
    }
}
