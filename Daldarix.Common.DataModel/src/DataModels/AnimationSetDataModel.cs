using System.Collections.Generic;
using System.Reflection;
using Daldarix.Common.DataModel.Base;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.Interfaces;
using System;
using Daldarix.Common.Project.Types;

namespace Daldarix.Common.DataModel.DataModels
{
    /// <summary>
    /// Contains data about a set of animations.
    /// </summary>
    [Serializable]
    [Obfuscation(Exclude = true)]
    public class AnimationSetDataModel : BaseDataModel, IAnimationSetDataModel
    {
        /// <summary>
        /// Duration in seconds; nothing here ties it to the keyframes even when the automatic flag
        /// is set.
        /// </summary>
        private float duration;

        /// <summary>
        /// The duration in seconds that the animation set should be.
        /// </summary>
        public float Duration
        {
            get => this.duration;
            set
            {
                this.duration = value;
                this.RaiseThisPropertyChanged("Duration");

            }
        }

        private bool automaticallySetDurationToLastKeyframeTime;

        /// <summary>
        /// Whether or not the duration should be set to the last keyframe time or not.
        /// </summary>
        public bool AutomaticallySetDurationToLastKeyframeTime
        {
            get => this.automaticallySetDurationToLastKeyframeTime;
            set
            {
                this.automaticallySetDurationToLastKeyframeTime = value;
                this.RaiseThisPropertyChanged("AutomaticallySetDurationToLastKeyframeTime");

            }
        }

        private float defaultFramesPerSecond;

        /// <summary>
        /// The default frames per second the animation set should playback at.
        /// </summary>
        public float DefaultFramesPerSecond
        {
            get => this.defaultFramesPerSecond;
            set
            {
                this.defaultFramesPerSecond = value;
                this.RaiseThisPropertyChanged("DefaultFramesPerSecond");

            }
        }

        /// <summary>
        /// Animations in insertion order; there is no remove method on this type.
        /// </summary>
        private ObservableList<IAnimationDataModel> animations = new ObservableList<IAnimationDataModel>();

        /// <summary>
        /// The animations.
        /// </summary>
        public IObservableEnumerable<IAnimationDataModel> Animations => this.animations;

        /// <summary>
        /// Adds an animation.
        /// </summary>
        /// <param name="animation"></param>
        public void AddAnimation(IAnimationDataModel animation)
        {
            this.animations.Add(animation);
        }

        /// <summary>
        /// The animations are owned data of the set.
        /// </summary>
        public override IEnumerable<IBaseDataModel> DataReferences
        {
            get { return this.Animations; }
        }
        /// <summary>
        /// The clone receives its own list so changes to one set's membership do not show in the
        /// other.
        /// </summary>
        public override object Clone(bool replaceGuid)
        {
            //ensure we clone our animations
            AnimationSetDataModel retVal = (AnimationSetDataModel)base.Clone(replaceGuid);
            retVal.animations = (ObservableList<IAnimationDataModel>)this.animations.Clone();
            return retVal;
        }
    }
}
