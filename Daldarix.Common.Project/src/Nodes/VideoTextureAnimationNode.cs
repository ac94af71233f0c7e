using System;
using System.Reflection;

namespace Daldarix.Common.Project.Nodes
{
    /// <summary>
    /// The basic animation node.
    /// </summary>
    [Serializable, Obfuscation(Exclude = true)]
    public class VideoTextureAnimationNode : AnimationNode
    {
        /// <summary>
        /// Gets or sets the duration.
        /// </summary>
        /// <value>
        /// The duration.
        /// </value>
        public float Duration { get; set; }

        /// <summary>
        /// Gets or sets the start time.
        /// </summary>
        /// <value>
        /// The start time.
        /// </value>
        public float StartTime { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="VideoTextureAnimationNode"/> class.
        /// </summary>
        public VideoTextureAnimationNode()
        {
            // Both start at zero. Any meaning of a zero duration lies with the code that reads it.
            this.Duration = 0.0f;
            this.StartTime = 0.0f;
        }
    }
}
