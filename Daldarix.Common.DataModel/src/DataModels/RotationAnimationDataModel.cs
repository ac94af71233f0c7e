/*
 * Settings for one rotation animation: axis, center, total angle, timing, easing, looping, lock
 * state, ribbon toggle, display color and owning group. Most setters return early on an equal
 * value and otherwise raise a property-changed notification with the property's name. LoopMethod,
 * IsLocked, ElementColor and Parent always raise. The constructor assigns its defaults through
 * these setters, so any default that differs from the field's initial value raises a notification
 * during construction. Parent is reported through LinkReferences.
 */
using System;
 using System.Collections.Generic;
using System.Reflection;
using Daldarix.Common.Base.Animation;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels.Interfaces;

namespace Daldarix.Common.DataModel.DataModels
{
    [Serializable]
    [Obfuscation(Exclude = true)]
    public class RotationAnimationDataModel : BaseDataModel, IRotationAnimationDataModel
    {
        #region Helper properties

        private Float3 axisOfRotation;
        public Float3 AxisOfRotation
        {
            get { return axisOfRotation; }
            set
            {
                // The comparison uses Float3's == operator, so an assignment raises a notification
                // only when that operator reports a difference.
                if (axisOfRotation == value) return;

                axisOfRotation = value;

                RaiseThisPropertyChanged("AxisOfRotation");
            }
        }

        private Float3 centerOfRotation;
        public Float3 CenterOfRotation
        {
            get { return centerOfRotation; }
            set
            {
                if (centerOfRotation == value) return;

                centerOfRotation = value;

                RaiseThisPropertyChanged("CenterOfRotation");
            }
        }

        /// <summary>
        /// The default of 2π means one full turn, which puts the angle in radians.
        /// </summary>
        private float totalRotation;
        public float TotalRotation
        {
            get { return totalRotation; }
            set
            {
                // Exact float equality is used, so a value that differs only by rounding error
                // still counts as a change and raises a notification.
                if (totalRotation == value) return;

                totalRotation = value;

                RaiseThisPropertyChanged("TotalRotation");
            }
        }

        /// <summary>
        /// Duration, StartTime, EaseIn and EaseOut follow the same pattern with exact float
        /// comparison. The constructor sets them to 0, which equals their initial value, so those
        /// assignments raise nothing.
        /// </summary>
        private float duration;
        public float Duration
        {
            get { return duration; }
            set
            {
                if (duration == value) return;

                duration = value;

                RaiseThisPropertyChanged("Duration");
            }
        }

        private float startTime;
        public float StartTime
        {
            get { return startTime; }
            set
            {
                if (startTime == value) return;

                startTime = value;

                RaiseThisPropertyChanged("StartTime");
            }
        }

        private float easeIn;
        public float EaseIn
        {
            get { return easeIn; }
            set
            {
                if (easeIn == value) return;

                easeIn = value;

                RaiseThisPropertyChanged("EaseIn");
            }
        }

        private float easeOut;
        public float EaseOut
        {
            get { return easeOut; }
            set
            {
                if (easeOut == value) return;

                easeOut = value;

                RaiseThisPropertyChanged("EaseOut");
            }
        }

        private bool rotateAroundAimTarget;
        public bool RotateAroundAimTarget
        {
            get { return rotateAroundAimTarget; }
            set
            {
                if (rotateAroundAimTarget == value) return;

                rotateAroundAimTarget = value;

                RaiseThisPropertyChanged("RotateAroundAimTarget");
            }
        }

        /// <summary>
        /// No equality check here, so re-assigning the same loop method still raises "LoopMethod".
        /// </summary>
        private AnimationLoopingEnum loopMethod;
        public AnimationLoopingEnum LoopMethod
        {
            get { return loopMethod; }
            set
            {
                loopMethod = value;

                RaiseThisPropertyChanged("LoopMethod");
            }
        }

        /// <summary>
        /// This setter always raises "IsLocked" as well, even if the value is unchanged.
        /// </summary>
        private bool isLocked;
        public bool IsLocked
        {
            get { return isLocked; }
            set
            {
                isLocked = value;

                RaiseThisPropertyChanged("IsLocked");
            }
        }

        private bool _ribbonEnabled;
        public bool RibbonEnabled
        {
            get { return _ribbonEnabled; }
            set
            {
                if (_ribbonEnabled == value) return;
                _ribbonEnabled = value;
                RaiseThisPropertyChanged("RibbonEnabled");
            }
        }

        /// <summary>
        /// This setter compares nothing, so assigning the same color instance raises "ElementColor"
        /// again.
        /// </summary>
        private ISimpleColorInfo _elementColor;
        public ISimpleColorInfo ElementColor
        {
            get
            {
                return _elementColor;
            }
            set
            {
                _elementColor = value;
                RaiseThisPropertyChanged("ElementColor");
            }
        }

        /// <summary>
        /// Setting Parent raises "Parent" on every assignment. The group it points to is reported
        /// through LinkReferences below.
        /// </summary>
        private IGroupedAnimationDm _parent;
        public IGroupedAnimationDm Parent
        {
            get { return _parent; }
            set
            {
                _parent = value;
                RaiseThisPropertyChanged("Parent");
            }
        }
        #endregion

        #region IBaseDataModel excess

        /// <summary>
        /// Yields the parent group only when it is set, so an unparented rotation yields an empty
        /// sequence.
        /// </summary>
        public override IEnumerable<IBaseDataModel> LinkReferences
        {
            get
            {
                if (Parent != null)
                    yield return Parent;
            }
        }

        #endregion

        /// <summary>
        /// Defaults are a rotation about +Y through the origin by one full turn, starting at time 0
        /// with zero duration and no easing. LoopMethod, IsLocked, RibbonEnabled, ElementColor and
        /// Parent keep their type defaults.
        /// </summary>
        public RotationAnimationDataModel()
        {
            AxisOfRotation = new Float3(0, 1, 0);
            CenterOfRotation = Float3.Origin;
            TotalRotation = 2 * (float)Math.PI;
            StartTime = 0;
            Duration = 0;
            EaseIn = 0;
            EaseOut = 0;
        }
    }
}
