/*
 * Serializable animation node subtype with no members beyond those it inherits.
 */
using System;
using System.Reflection;

namespace Daldarix.Common.Project.Nodes
{
    [Serializable]
    [Obfuscation(Exclude = true)]
    public class GroupedAnimationNode : AnimationNode
    {
        public GroupedAnimationNode()
        {
        }
    }
}
