/*
 * Holds one serializable keyframe: its time, its channel set data, and flags for simulation,
 * locking and hiding.
 */
using Daldarix.Common.Project.Animation;
using Daldarix.Common.Project.Project;
using System;
using System.Reflection;

namespace Daldarix.Common.Project.Nodes
{
    [Serializable]
    [Obfuscation(Exclude = true)]
    public class AnimationKeyframeNode : BaseNode
    {
        /// <summary>
        /// Only IsBeingSimulated is set here; IsLocked and Hidden keep the default false.
        /// </summary>
        public AnimationKeyframeNode()
        {
            this.IsBeingSimulated = false;
        }

        public float Time { get; set; }

        public KeyframeChannelSetData ChannelData { get; set; }

        public bool IsBeingSimulated { get; set; }

        public bool IsLocked { get; set; }

        public bool Hidden { get; set; }
    }
}
