/*
 * Stores one channel's curve settings: tangent rules, tangents, tensions and eases for both sides
 * of a keyframe. Each setter raises a change notification only when the value actually changes,
 * and Clone yields a copy whose curve values are separate from the source's.
 */
using System;
using System.Reflection;

using Daldarix.Common.Base.Animation;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.Base.General;

namespace Daldarix.Common.DataModel.DataModels
{
    [Serializable, Obfuscation(Exclude = true)]
    public class AnimationKeyframeCurveParameters : BindableObject, IAnimationKeyframeCurveParameters, ICloneable
    {
        private AnimationKeyframeTangentRule tangentRuleIn;
        private AnimationKeyframeTangentRule tangentRuleOut;
        private float tangentIn;
        private float tangentOut;
        private float tensionIn;
        private float tensionOut;
        private float easeIn;
        private float easeOut;

        public AnimationKeyframeTangentRule TangentRuleIn
        {
            get { return tangentRuleIn; }
            set
            {
                // Assigning the value already held returns early, so listeners only hear about
                // real changes.
                if (tangentRuleIn == value)
                    return;
                tangentRuleIn = value;
                // The notification comes after the field is updated, so a handler reading the
                // property sees the new value.
                RaiseThisPropertyChanged(nameof(TangentRuleIn));
            }
        }

        public AnimationKeyframeTangentRule TangentRuleOut
        {
            get { return tangentRuleOut; }
            set
            {
                if (tangentRuleOut == value)
                    return;
                tangentRuleOut = value;
                RaiseThisPropertyChanged(nameof(TangentRuleOut));
            }
        }

        public float TangentIn
        {
            get { return tangentIn; }
            set
            {
                // Float comparison is exact: any tiny difference raises the notification, and NaN,
                // never equal to itself, raises it on every assignment.
                if (tangentIn == value)
                    return;
                tangentIn = value;
                RaiseThisPropertyChanged(nameof(TangentIn));
            }
        }

        public float TangentOut
        {
            get { return tangentOut; }
            set
            {
                if (tangentOut == value)
                    return;
                tangentOut = value;
                RaiseThisPropertyChanged(nameof(TangentOut));
            }
        }

        public float TensionIn
        {
            get { return tensionIn; }
            set
            {
                if (tensionIn == value)
                    return;
                tensionIn = value;
                RaiseThisPropertyChanged(nameof(TensionIn));
            }
        }

        public float TensionOut
        {
            get { return tensionOut; }
            set
            {
                if (tensionOut == value)
                    return;
                tensionOut = value;
                RaiseThisPropertyChanged(nameof(TensionOut));
            }
        }

        public float EaseIn
        {
            get { return easeIn; }
            set
            {
                if (easeIn == value)
                    return;
                easeIn = value;
                RaiseThisPropertyChanged(nameof(EaseIn));
            }
        }

        public float EaseOut
        {
            get { return easeOut; }
            set
            {
                if (easeOut == value)
                    return;
                easeOut = value;
                RaiseThisPropertyChanged(nameof(EaseOut));
            }
        }

        public AnimationKeyframeCurveParameters()
        {
            // Rules start at Invalid while tangent, tension and ease values start at 0, the same
            // values the channel set's predominant-value methods return for an empty set.
            tangentRuleIn = AnimationKeyframeTangentRule.Invalid;
            tangentRuleOut = AnimationKeyframeTangentRule.Invalid;
        }

        public object Clone()
        {
            // Every field declared here is an enum or a float, so this shallow copy already leaves
            // the clone's curve values independent of the source.
            return MemberwiseClone();
        }
    }
}
