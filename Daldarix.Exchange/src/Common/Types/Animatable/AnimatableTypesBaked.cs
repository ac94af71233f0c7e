using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Daldarix.Exchange.Common.Types.Animatable {
    /// <summary>
    /// Represents a baked animatable floating point number.
    /// </summary>
    /// <seealso cref="AnimatableFloat"/>
    [DataContract]
    public class BakedAnimatableFloat
    {
        /// <summary>
        /// Gets or sets the default value of the float.
        /// </summary>
        [DataMember]
        public float DefaultValue { get; set; }

        /// <summary>
        /// Gets or sets the sample rate in samples per second.
        /// </summary>
        [DataMember]
        public float SamplesPerSecond { get; set; }

        /// <summary>
        /// Gets or sets the animation start time.
        /// </summary>
        [DataMember]
        public float AnimStartTime { get; set; }

        /// <summary>
        /// Gets or sets a dictionary that maps animation set name to the float sequence.
        /// </summary>
        [DataMember]
        public IDictionary<string, List<float>> AnimationSetNameToSequenceDictionary { get; set; }

        /// <summary>
        /// This is true only when at least one animation set has a sequence. A null dictionary
        /// after deserialization counts as not animated.
        /// </summary>
        public bool ContainsAnimationData
        {
            get
            {
                return AnimationSetNameToSequenceDictionary != null && AnimationSetNameToSequenceDictionary.Keys.Count > 0;
            }
        }

        /// <summary>
        /// The defaults are 60 samples per second starting at time 0. At 60 samples per second,
        /// sample n lies at n/60 seconds after AnimStartTime, so sample 30 is at 0.5 seconds.
        /// </summary>
        public BakedAnimatableFloat()
        {
            SamplesPerSecond = 60;
            AnimStartTime = 0;
            AnimationSetNameToSequenceDictionary = new Dictionary<string, List<float>>();
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // The result is the default value plus a marker when baked data exists. For example,
            // 1.5 with sequences gives "1.5 (Animated, baked)".
            return string.Format("{0}{1}", DefaultValue, ContainsAnimationData ? " (Animated, baked)" : string.Empty);
        }
    }
    
    /// <summary>
    /// Represents a baked animatable Matrix34.
    /// </summary>
    [DataContract]
    public class BakedAnimatableMatrix34
    {
        /// <summary>
        /// Gets or sets the default value of the Matrix.
        /// </summary>
        [DataMember]
        public Matrix34 DefaultValue { get; set; }

        /// <summary>
        /// Gets or sets the sample rate in samples per second.
        /// </summary>
        [DataMember]
        public float MatrixSamplesPerSecond { get; set; }

        /// <summary>
        /// Gets or sets the animation start time.
        /// </summary>
        [DataMember]
        public float AnimStartTime { get; set; }

        /// <summary>
        /// Gets or sets a dictionary that maps animation set name to the Matrix sequence.
        /// </summary>
        [DataMember]
        public IDictionary<string, List<Matrix34>> AnimationSetNameToMatrixSequenceDictionary { get; set; }

        public bool ContainsAnimationData
        {
            get
            {
                return AnimationSetNameToMatrixSequenceDictionary != null && AnimationSetNameToMatrixSequenceDictionary.Keys.Count > 0;
            }
        }

        /// <summary>
        /// The constructor uses the same 60 samples per second and zero start as
        /// BakedAnimatableFloat. DefaultValue is left at the default Matrix34.
        /// </summary>
        public BakedAnimatableMatrix34()
        {
            MatrixSamplesPerSecond = 60;
            AnimStartTime = 0;
            AnimationSetNameToMatrixSequenceDictionary = new Dictionary<string, List<Matrix34>>();
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // This relies on the ToString of Matrix34 for the value part.
            return string.Format("{0}{1}", DefaultValue, ContainsAnimationData ? " (Animated, baked)" : string.Empty);
        }
    }
}
