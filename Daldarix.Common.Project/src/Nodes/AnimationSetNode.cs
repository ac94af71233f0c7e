using Daldarix.Common.Base;
using Daldarix.Common.Base.Collections;
using System;

namespace Daldarix.Common.Project.Nodes
{
    /// <summary>
    /// Represents the AnimationSetNode
    /// </summary>
    [Serializable]
    [System.Reflection.Obfuscation(Exclude = true)]
    public class AnimationSetNode : BaseNode
    {
        /// <summary>
        /// Constructor.
        /// Initializes a new instance of the <see cref="AnimationSetNode" /> class.
        /// </summary>
        public AnimationSetNode()
        {           
            // A new set runs at 30 frames per second with a duration of 0 seconds. At 30 fps, a
            // 2-second duration spans 60 frames.
            DefaultFramesPerSecond = 30.0F;
            // This starts off, so Duration stays at the value set on this node until something
            // turns this flag on.
            AutomaticallySetDurationToLastKeyframeTime = false;
            Duration = 0f;
        }

        /// <summary>
        /// Gets or sets the duration for this AnimationSet in seconds.
        /// </summary>
        public float Duration { get; set; }
        /// <summary>
        /// Gets or sets the default frames per second for this AnimationSet.
        /// </summary>
        public float DefaultFramesPerSecond { get; set; }        
        /// <summary>
        /// Gets or sets a value indicating whether [automatically set duration to last frame time].
        /// </summary>
        public bool AutomaticallySetDurationToLastKeyframeTime { 
            get; 
            set; }
    }

  
}
