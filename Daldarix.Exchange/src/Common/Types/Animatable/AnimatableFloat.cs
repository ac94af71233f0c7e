/*
 * A float with a default value plus optional per-animation-set curves inherited from the base
 * property, serialized as a data contract.
 */
using System.Runtime.Serialization;

namespace Daldarix.Exchange.Common.Types.Animatable
{
    [DataContract]
    public class AnimatableFloat : AnimatableProperty
    {
        [DataMember]
        public float DefaultValue { get; set; }

        #region Equals and GetHashCode Implementation

        public override bool Equals(object obj)
        {
            AnimatableFloat otherFloat = obj as AnimatableFloat;

            if (otherFloat == null)
            {
                return false;
            }

            // Only DefaultValue is compared and curves are ignored, so 1.5 with curves equals 1.5
            // without; GetHashCode uses the same value to stay consistent.
            return DefaultValue.Equals(otherFloat.DefaultValue);
        }

        public override int GetHashCode()
        {
            return DefaultValue.GetHashCode();
        }

        #endregion

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            // Prints, for example, "2.5 (Animated)" when any curve set exists, else "2.5".
            return string.Format("{0}{1}", DefaultValue, ContainsAnimationData ? " (Animated)" : string.Empty);
        }
    }
}
