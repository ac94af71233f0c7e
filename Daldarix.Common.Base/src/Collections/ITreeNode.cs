/*
 * Declares two tree-node contracts. The untyped one links only to other ITreeNode instances. The
 * generic one also carries Data and can add a child straight from a data value, returning the
 * resulting node.
 */
using System.Collections.Generic;

namespace Daldarix.Common.Base.Collections
{
    public interface ITreeNode
    {
        ITreeNode Parent
        {
            get;
            set;
        }

        int ChildCount { get; }

        IList<ITreeNode> GetChildren();

        ITreeNode GetChild(int index);

        void AddChild(ITreeNode child);

        void RemoveChild(ITreeNode child);

        bool ContainsChild(ITreeNode child);
    }

    /// <summary>
    /// Does not inherit ITreeNode, so a node of one kind cannot be passed where the other is
    /// expected.
    /// </summary>
    public interface ITreeNode<T>
    {
        T Data
        {
            get;
            set;
        }

        ITreeNode<T> Parent
        {
            get;
            set;
        }

        int ChildCount { get; }

        IList<ITreeNode<T>> GetChildren();

        ITreeNode<T> GetChild(int index);

        ITreeNode<T> AddChild(T data);

        void AddChild(ITreeNode<T> child);

        void RemoveChild(ITreeNode<T> child);

        bool ContainsChild(ITreeNode<T> child);
    }
}
