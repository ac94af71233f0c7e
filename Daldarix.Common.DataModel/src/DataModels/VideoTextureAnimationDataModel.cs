/*
 * Holds timing and display settings for a video texture animation: duration, start time, loop
 * method, lock and ribbon flags, a display color and the group it belongs to. Duration, StartTime
 * and RibbonEnabled skip notification when the value is unchanged, while the other setters always
 * notify. LinkReferences reports the parent group when one is set.
 */
using System;
using System.Reflection;
using Daldarix.Common.Base.Animation;
using Daldarix.Common.DataModel.DataModels.Interfaces;

namespace Daldarix.Common.DataModel.DataModels
{
    [Serializable]
    [Obfuscation(@Exclude = true)]
    public class VideoTextureAnimationDataModel : BaseDataModel, IVideoTextureAnimationDataModel
    {
        private float duration;

        public float Duration
        {
            get { return duration; }
            set
            {
                // Uses exact float comparison: 2.0 to 2.0 raises nothing, but any small
                // difference, such as 2.0 to 2.0000002, notifies.
                if (duration == value)
                    return;

                duration = value;
                RaiseThisPropertyChanged("Duration");
            }
        }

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
                if (_ribbonEnabled == value)
                    return;

                _ribbonEnabled = value;
                RaiseThisPropertyChanged("RibbonEnabled");
            }
        }

        private float startTime;

        public float StartTime
        {
            get { return startTime; }
            set
            {
                // Early out if nothing changed
                if (startTime == value)
                    return;

                startTime = value;
                RaiseThisPropertyChanged("StartTime");
            }
        }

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

        private ISimpleColorInfo _elementColor;

        public ISimpleColorInfo ElementColor
        {
            get { return _elementColor; }
            set
            {
                _elementColor = value;
                RaiseThisPropertyChanged("ElementColor");
            }
        }

        private IGroupedAnimationDm _parent;

        public IGroupedAnimationDm Parent
        {
            get { return _parent; }
            // Stored by reference; this setter does not add the animation to the group.
            set
            {
                _parent = value;
                RaiseThisPropertyChanged("Parent");
            }
        }

        public override System.Collections.Generic.IEnumerable<IBaseDataModel> LinkReferences
        {
            get
            {
                // Only the parent group is reported; base.LinkReferences is not included.
                if (Parent != null)
                    yield return Parent;
            }
        }
    }
}
