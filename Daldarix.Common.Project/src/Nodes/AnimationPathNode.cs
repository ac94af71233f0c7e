using Daldarix.Common.Base;
using Daldarix.Common.Base.Animation;
using Daldarix.Common.Base.Collections;
using System;
using System.Xml.Serialization;

namespace Daldarix.Common.Project.Nodes
{
    /// <summary>
    /// Represents the AnimationPathNode
    /// </summary>
    [Serializable]
    [System.Reflection.Obfuscation(Exclude = true)]
    public class AnimationPathNode : AnimationNode
    {
        /// <summary>
        /// Constructor.
        /// Initializes a new instance of the <see cref="AnimationPathNode" /> class.
        /// </summary>
        public AnimationPathNode()
        {
            // Starts as an empty list rather than null, so ChangeGuidReference can copy and
            // iterate it without a null check. This holds only until something assigns null
            // through the public setter.
            AnimationKeyframeNodeGuidList = new GuidList();
            // Thickness, pulse rate and segment time start at 0.2, 1.0 and 0.05.
            // LoopEndSegmentLength and VisualizationDisplaySegmentOrientation are not set here, so
            // they keep their type defaults of 0 and false.
            VisualizationThickness = 0.2f;
            VisualizationPulseRate = 1.0F;
            VisualizationSegmentTime = 0.05f;
            // Auto keyframing starts on, and quaternion rotation starts off.
            EnableAutoKeyframing = true;
            EnableQuaternionRotation = false;
            KeyframeTangentRuleIn = AnimationKeyframeTangentRule.Smooth;
            KeyframeTangentRuleOut = AnimationKeyframeTangentRule.Smooth;
            // A new path starts unlocked, with the ribbon shown and with no looping.
            LoopMethod = AnimationLoopingEnum.Clamp;
            IsLocked = false;
            RibbonEnabled = true;
            // A new path does not use fixed time, so it starts with an empty time zone identifier
            // rather than null.
            IsFixedTime = false;
            TimeZoneId = "";
        }
        /// <summary>
        /// Gets or sets the guid list of AnimationNodes
        /// </summary>
        public GuidList AnimationKeyframeNodeGuidList { get; set; }
        /// <summary>
        /// Gets or sets the loop end segment length.
        /// </summary>
        /// <value>
        /// The length of the loop end segment.
        /// </value>
        public float LoopEndSegmentLength { get; set; }
        /// <summary>
        /// Gets or sets the visualization thickness.
        /// </summary>
        /// <value>
        /// The visualization thickness.
        /// </value>
        public float VisualizationThickness { get; set; }
        /// <summary>
        /// Gets or sets the visualization pulse rate.
        /// </summary>
        /// <value>
        /// The visualization pulse rate.
        /// </value>
        public float VisualizationPulseRate { get; set; }
        /// <summary>
        /// Gets or sets the visualization segment time.
        /// </summary>
        /// <value>
        /// The visualization segment time.
        /// </value>
        public float VisualizationSegmentTime { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether the segment orientation is displayed.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the segment orientation is displayed; otherwise, <c>false</c>.
        /// </value>
        public bool VisualizationDisplaySegmentOrientation { get; set; }   
        /// <summary>
        /// Gets or sets a value indicating whether [enable auto keyframing].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [enable auto keyframing]; otherwise, <c>false</c>.
        /// </value>
        public bool EnableAutoKeyframing { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether [enable quaternion rotation].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [enable quaternion rotation]; otherwise, <c>false</c>.
        /// </value>
        public bool EnableQuaternionRotation { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this path uses a fixed time.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is fixed time; otherwise, <c>false</c>.
        /// </value>
        public bool IsFixedTime { get; set; }
        /// <summary>
        /// Gets or sets the time zone identifier.
        /// </summary>
        /// <value>
        /// The time zone identifier.
        /// </value>
        public string TimeZoneId { get; set; }
        /// <summary>
        /// Gets or sets the keyframe tangent rule In.
        /// </summary>
        /// <value>
        /// The keyframe tangent rule In.
        /// </value>
        public AnimationKeyframeTangentRule KeyframeTangentRuleIn { get; set; }
        /// <summary>
        /// Gets or sets the keyframe tangent rule Out.
        /// </summary>
        /// <value>
        /// The keyframe tangent rule Out.
        /// </value>
        public AnimationKeyframeTangentRule KeyframeTangentRuleOut { get; set; }

        #region Methods

        /// <summary>
        /// Changes the unique identifier references of the node, e.g. if the node user GUIDs, 
        /// the GUID references must be updated appropriately in this method.
        /// </summary>
        /// <param name="oldGuid">The old unique identifier.</param>
        /// <param name="newGuid">The new unique identifier.</param>
        public override void ChangeGuidReference(Guid oldGuid, Guid newGuid)
        {
            // Iterates over a snapshot copy because the loop body removes from and adds to the
            // live list, and changing a list while enumerating it directly would throw. The
            // snapshot also keeps a newly added newGuid from being visited again in the same pass.
            foreach (Guid animationNodeGuid in new
                System.Collections.Generic.List<Guid>(AnimationKeyframeNodeGuidList))
            {
                // Every entry equal to oldGuid triggers one replacement, so if the list holds
                // oldGuid twice, it is swapped twice. If oldGuid is absent, the list is left
                // unchanged.
                if (animationNodeGuid == oldGuid)
                {
                    // Remove takes out only the first matching entry, and Add appends at the end.
                    // So the replacement does not keep the old entry's position. For example,
                    // replacing B in [A, B, C] gives [A, C, newGuid].
                    AnimationKeyframeNodeGuidList.Remove(oldGuid);
                    AnimationKeyframeNodeGuidList.Add(newGuid);
                }
            }
        }

        #endregion Methods
    }
}
