namespace Daldarix.Common.Project.Nodes
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    using Daldarix.Common.Base.Animation;
    using Daldarix.Common.Project.Animation;

    /// <summary>
    /// The basic animation node.
    /// </summary>
    [Serializable, Obfuscation(Exclude = true)]
    public abstract class SequenceAnimationNodeBase : BaseNode
    {
        /// <summary>
        /// Gets or sets the unary animation data.
        /// </summary>
        /// <value>
        /// The unary animation data.
        /// </value>
        public GuidSequenceAnimationData GuidSequenceAnimationData { get; set; }

        /// <summary>
        /// Changes a guid for a referenced node guid.
        /// </summary>
        /// <param name="oldGuid">The original referenced guid.</param>
        /// <param name="newGuid">The guid to replace the original.</param>
        public override void ChangeGuidReference(Guid oldGuid, Guid newGuid)
        {
            // Matching keys are removed and re-added with the new guid at the same key time, so
            // timing is preserved. Throws if GuidSequenceAnimationData is null.
            foreach(float keyTime in this.GuidSequenceAnimationData.GetAllKeys())
            {
                // Equals is used so the comparison holds whatever type GetValue returns.
                if (this.GuidSequenceAnimationData.GetValue(keyTime).Equals(oldGuid))
                {
                    this.GuidSequenceAnimationData.RemoveKey(keyTime);
                    this.GuidSequenceAnimationData.AddKey(keyTime, newGuid);
                }
            }
        }
        
        /// <summary>
        /// Gets all the referenced nodes.
        /// </summary>
        /// <returns>A list of node Guids that are referenced.</returns>
        public override IList<Guid> GetAllReferencedNodes()
        {
            // One entry per key, so a guid that appears at several key times is listed once for
            // each time.
            return this.GuidSequenceAnimationData.GetAllKeys().Select(key => GuidSequenceAnimationData.GetValue(key)).ToList();
        }
        
        /// <summary>
        /// Gets or sets the loop method.
        /// </summary>
        /// <value>The loop method.</value>
        public AnimationLoopingEnum LoopMethod { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is locked.
        /// </summary>
        /// <value><c>true</c> if this instance is locked; otherwise, <c>false</c>.</value>
        public bool IsLocked { get; set; }

        /// <summary>
        /// Gets or sets the color information.
        /// </summary>
        /// <value>The color information.</value>
        public SimpleColorNode ColorInfo { get; set; }
    }
}
