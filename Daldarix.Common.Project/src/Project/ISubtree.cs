/*
 * Tree of BaseNodes with a root and a NodeHashList table. It offers Guid lookup through IGetNode
 * and a generic Find that takes a starting node, a Type and a maximum recursion depth.
 */
using System;
using System.Collections.Generic;
using Daldarix.Common.Project.Nodes;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;

namespace Daldarix.Common.Project.Project
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public interface ISubtree : IGetNode
    {
        BaseNode RootNode { get; }
        NodeHashList NodeTable { get; } 
        IList<TNode> Find<TNode>(BaseNode root, Type type, int maxLevelsOfRecursion) where TNode : BaseNode;
	}
}
