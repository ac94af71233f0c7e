/*
 * Holds a serializable animation: its looping method, its lock and ribbon flags, and a
 * SimpleColorNode with its color information.
 */
using Daldarix.Common.Base.Animation;
using Daldarix.Common.Project.Project;
using System;
using System.Reflection;

namespace Daldarix.Common.Project.Nodes
{
    [Serializable]
    [Obfuscation(Exclude = true)]
    public class AnimationNode : BaseNode
    {
        public AnimationLoopingEnum LoopMethod { get; set; }

        public bool IsLocked { get; set; }

        public bool RibbonEnabled { get; set; }

        public SimpleColorNode ColorInfo { get; set; }
    }
}
