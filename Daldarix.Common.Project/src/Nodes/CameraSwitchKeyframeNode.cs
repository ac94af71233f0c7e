/*
 * Extends a keyframe with the Guid of a camera node; the time, channel data and flags are
 * inherited.
 */
using System;
using System.Reflection;
using Daldarix.Common.Project.Project;

namespace Daldarix.Common.Project.Nodes
{
    [Serializable]
    [Obfuscation(Exclude = true)]
    public class CameraSwitchKeyframeNode : AnimationKeyframeNode
    {
        public Guid CameraGuid { get; set; }
    }
}
