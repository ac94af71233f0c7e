using System.Collections.Generic;
using System.Reflection;
using Daldarix.Common.DataModel.Base;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Base.Animation;
using System;
using Daldarix.Common.Project.Types;

namespace Daldarix.Common.DataModel.DataModels
{
    /// <summary>
    /// Contains data about an animation.
    /// </summary>
    [Serializable]
    [Obfuscation(Exclude = true)]
    public class KeyframedAnimationDataModel : BaseDataModel, IKeyframedAnimationDataModel
    {
        /// <summary>
        /// Keyframes are kept in insertion order; nothing here sorts them by Time or rejects
        /// duplicates.
        /// </summary>
        ObservableList<IAnimationKeyframeDataModel> animationKeyframes = new ObservableList<IAnimationKeyframeDataModel>();

        /// <summary>
        /// The animation keyframes.
        /// </summary>
        public IObservableEnumerable<IAnimationKeyframeDataModel> AnimationKeyframes => this.animationKeyframes;

        /// <summary>
        /// Adds an animation keyframe.
        /// </summary>
        /// <param name="animationKeyframe"></param>
        public void AddAnimationKeyframe(IAnimationKeyframeDataModel animationKeyframe)
        {
            // No null or duplicate check; the same keyframe can be added twice.
            this.animationKeyframes.Add(animationKeyframe);
        }

        /// <summary>
        /// Removes an animation keyframe.
        /// </summary>
        /// <param name="animationKeyframe"></param>
        public void RemoveAnimationKeyframe(IAnimationKeyframeDataModel animationKeyframe)
        {
            // Removing a keyframe that is not in the list is left to ObservableList.Remove.
            this.animationKeyframes.Remove(animationKeyframe);
        }

        private float loopEndSegmentLength;

        /// <summary>
        /// The duration of the end of the animation that should be blended with the start when looping.
        /// </summary>
        public float LoopEndSegmentLength
        {
            get => this.loopEndSegmentLength;
            set
            {
                this.loopEndSegmentLength = value;
                this.RaiseThisPropertyChanged("LoopEndSegmentLength");

            }
        }

        /// <summary>
        /// Auto keyframing starts enabled on new animations.
        /// </summary>
        private bool enableAutoKeyframing = true;

        /// <summary>
        /// A toggle to enable automatic setting of keyframes when they are moved or changed.
        /// </summary>
        public bool EnableAutoKeyframing
        {
            get => this.enableAutoKeyframing;
            set
            {
                this.enableAutoKeyframing = value;
                this.RaiseThisPropertyChanged("EnableAutoKeyframing");

            }
        }

        private bool enableQuaternionRotation;

        /// <summary>
        /// Whether or not the animated object is rotated using quaternion rotation. 
        /// </summary>
        public bool EnableQuaternionRotation
        {
            get => this.enableQuaternionRotation;
            set
            {
                this.enableQuaternionRotation = value;
                this.RaiseThisPropertyChanged("EnableQuaternionRotation");

            }
        }

        private AnimationKeyframeTangentRule keyframeTangentRuleIn;
        /// <summary>
        /// The <see cref="AnimationKeyframeTangentRule" /> rule for keyframes as they are moved.
        /// </summary>
        public AnimationKeyframeTangentRule KeyframeTangentRuleIn
        {
            get => this.keyframeTangentRuleIn;
            set
            {
                this.keyframeTangentRuleIn = value;
                this.RaiseThisPropertyChanged("KeyframeTangentRuleIn");

            }
        }

        private AnimationKeyframeTangentRule keyframeTangentRuleOut;

        /// <summary>
        /// The <see cref="AnimationKeyframeTangentRule" /> rule for keyframes as they are moved.
        /// </summary>
        public AnimationKeyframeTangentRule KeyframeTangentRuleOut
        {
            get => this.keyframeTangentRuleOut;
            set
            {
                this.keyframeTangentRuleOut = value;
                this.RaiseThisPropertyChanged("KeyframeTangentRuleOut");

            }
        }

        private AnimationLoopingEnum loopMethod;

        /// <summary>
        /// The <see cref="AnimationLoopingEnum" /> rule for looping at the end of the animation and returning to the start.
        /// </summary>
        public AnimationLoopingEnum LoopMethod
        {
            get => this.loopMethod;
            set
            {
                this.loopMethod = value;
                this.RaiseThisPropertyChanged("LoopMethod");

            }
        }

        /// <summary>
        /// Defaults: thickness 0.4 and a 0.1 second visualized segment; pulse rate starts at zero.
        /// </summary>
        private float visualizationThickness = 0.4f;
        /// <summary>
        /// The thickness of the visualization of this animation. 
        /// </summary>
        public float VisualizationThickness
        {
            get => this.visualizationThickness;
            set
            {
                this.visualizationThickness = value;
                this.RaiseThisPropertyChanged("VisualizationThickness");
            }
        }

        private float visualizationPulseRate;
        /// <summary>
        /// The rate the visualization segment pulses.
        /// </summary>
        public float VisualizationPulseRate
        {
            get => this.visualizationPulseRate;
            set
            {
                this.visualizationPulseRate = value;
                this.RaiseThisPropertyChanged("VisualizationPulseRate");
            }
        }

        private float visualizationSegmentTime = 0.1f;
        /// <summary>
        /// The length of the segment of animation that is visualized during playback.
        /// </summary>
        public float VisualizationSegmentTime
        {
            get => this.visualizationSegmentTime;
            set
            {
                this.visualizationSegmentTime = value;
                this.RaiseThisPropertyChanged("VisualizationSegmentTime");
            }
        }

        private bool visualizationDisplaySegmentOrientation;

        /// <summary>
        /// Displays orientation axes at certain locations along the animation during visualization.
        /// </summary>
        public bool VisualizationDisplaySegmentOrientation
        {
            get => this.visualizationDisplaySegmentOrientation;
            set
            {
                this.visualizationDisplaySegmentOrientation = value;
                this.RaiseThisPropertyChanged("VisualizationDisplaySegmentOrientation");
            }
        }

        private bool _isFixedTime;

        /// <summary>
        /// Denotes whether or not the animation should use a fixed time zone.
        /// </summary>
        public bool IsFixedTime
        {
            get => this._isFixedTime;
            set
            {
                this._isFixedTime = value;
                this.RaiseThisPropertyChanged("IsFixedTime");
            }
        }

        /// <summary>
        /// Only meaningful when IsFixedTime is true; no validation of the identifier is done here.
        /// </summary>
        private string _timeZoneId;

        /// <summary>
        /// Denotes what time zone we should use when the
        /// IsFixed bool is set to true.
        /// </summary>
        public string TimeZoneId
        {
            get => this._timeZoneId;
            set
            {
                this._timeZoneId = value;
                this.RaiseThisPropertyChanged("TimeZoneId");
            }
        }

        private bool isLocked;

        public bool IsLocked
        {
            get => this.isLocked;
            set
            {
                this.isLocked = value;
                this.RaiseThisPropertyChanged("IsLocked");
            }
        }

        private bool _ribbonEnabled;

        /// <summary>
        /// When enabled, the current location of the animation will appear as a ribbon in the scene.
        /// </summary>
        public bool RibbonEnabled
        {
            get => this._ribbonEnabled;
            set
            {
                // Unlike most setters here, this one skips the event when the value does not
                // change.
                if (this._ribbonEnabled == value)
                    return;
                this._ribbonEnabled = value;
                this.RaiseThisPropertyChanged("RibbonEnabled");
            }
        }

        private ISimpleColorInfo _elementColor;

        /// <summary>
        /// The UI color for this animation element.
        /// </summary>
        public ISimpleColorInfo ElementColor
        {
            get => this._elementColor;
            set
            {
                this._elementColor = value;
                this.RaiseThisPropertyChanged("ElementColor");
            }
        }

        /// <summary>
        /// Back link to the owning group; reported as a link reference, not as owned data.
        /// </summary>
        private IGroupedAnimationDm _parent;

        /// <summary>
        /// A link back to our parent animation. 
        /// </summary>
        public IGroupedAnimationDm Parent
        {
            get => this._parent;
            set
            {
                this._parent = value;
                this.RaiseThisPropertyChanged("Parent");
            }
        }

        /// <summary>
        /// The keyframes of this animation.
        /// </summary>
        public override IEnumerable<IBaseDataModel> DataReferences
        {
            // The keyframes are the data this animation owns, as opposed to the parent link below.
            get { return this.AnimationKeyframes; }
        }

        /// <summary>
        /// The links to the data models that this data model depends on.
        /// </summary>
        public override IEnumerable<IBaseDataModel> LinkReferences
        {
            get
            {
                // A root animation with no parent yields an empty sequence.
                if (this.Parent != null)
                {
                    yield return this.Parent;
                }
            }
        }

        /// <summary>
        /// The keyframe list is replaced by a cloned list so adding or removing on the copy does
        /// not affect this animation.
        /// </summary>
        public override object Clone(bool replaceGuid)
        {
            KeyframedAnimationDataModel retVal = (KeyframedAnimationDataModel)base.Clone(replaceGuid);
            // Whether the keyframes themselves are copied is up to ObservableList.Clone.
            retVal.animationKeyframes = (ObservableList<IAnimationKeyframeDataModel>)this.animationKeyframes.Clone();
            return retVal;
        }
    }
}
