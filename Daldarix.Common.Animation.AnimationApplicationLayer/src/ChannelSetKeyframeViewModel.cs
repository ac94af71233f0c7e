/*
 * Wraps one animation keyframe data model for the timeline. Frame time, the hidden flag and the
 * tangent rules come from the model, and edits are sent back through the UI changer rather than
 * set directly. The model's change events return through KeyframeDataModelPropertyChanged, which
 * refreshes the frame time and the cached tangent rules. Channel data is cast to
 * AnimationKeyframeChannelSet. The rules shown are its predominant ones, while setting a rule
 * applies it to every channel.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using Daldarix.Common.Base.Animation;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.LorbeTra.Manipulate.Interfaces;

namespace Daldarix.Common.Animation.AnimationApplicationLayer.ViewModels
{
    [Obfuscation(Exclude = true)]
    public class ChannelSetKeyframeViewModel : AKeyframeViewModel, IChannelSetKeyframeViewModel
    {
        private readonly IUiChanger uiChanger;

        public ChannelSetKeyframeViewModel(IUiChanger uiChanger)
        {
            this.uiChanger = uiChanger;
        }

        /// <summary>
        /// Almost every member reads this field, so a model must be assigned before they are used.
        /// </summary>
        private IAnimationKeyframeDataModel keyframe;

        public IAnimationKeyframeDataModel AnimationKeyframeDataModel
        {
            get { return keyframe; }
            set
            {
                // Reassigning the same model does nothing, so the handler is never attached twice.
                if (keyframe == value)
                {
                    return;
                }

                if (keyframe != null)
                {
                    keyframe.PropertyChanged -= KeyframeDataModelPropertyChanged;
                }

                keyframe = value;
                keyframe.PropertyChanged += KeyframeDataModelPropertyChanged;
                FrameTime = keyframe.Time;


                // The rule fields are filled directly rather than through the setters, so loading
                // a model writes nothing back through the changer.
                var channelSet = (AnimationKeyframeChannelSet) keyframe.ChannelData;
                tangentRuleIn = channelSet.GetPredominantTangentRuleIn();
                tangentRuleOut = channelSet.GetPredominantTangentRuleOut();

                RaiseThisPropertyChanged("AnimationKeyframeDataModel");
                RaisePropertyChanged(nameof(TangentRuleIn));
                RaisePropertyChanged(nameof(TangentRuleOut));
            }
        }

        public override Guid Guid
        {
            get { return keyframe.Guid; }
        }

        private Guid animationGuid;

        public override Guid AnimationGuid
        {
            get { return animationGuid; }
        }

        public void SetAnimationGuid(Guid guid)
        {
            // Raises a notification only on a real change.
            if (animationGuid == guid)
            {
                return;
            }
            animationGuid = guid;
            RaisePropertyChanged(nameof(AnimationGuid));
        }

        protected override void OnFrameTimeChanged(double t)
        {
            // The model stores time as a float. Comparing after the cast skips a write when the
            // double rounds to the value already stored, such as when the time came from the model
            // itself.
            if (keyframe.Time != (float) t)
            {
                uiChanger.ChangeProperty(keyframe, nameof(IAnimationKeyframeDataModel.Time), (float) t);
            }
        }

        private void KeyframeDataModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Every model change re-syncs FrameTime, not only a change to Time.
            FrameTime = keyframe.Time;

            if (e.PropertyName == nameof(IAnimationKeyframeDataModel.ChannelData))
            {
                // The cached rules are recomputed from the new channel data, bypassing the
                // setters, which would write the data back.
                var channelSet = (AnimationKeyframeChannelSet)keyframe.ChannelData;
                tangentRuleIn = channelSet.GetPredominantTangentRuleIn();
                tangentRuleOut = channelSet.GetPredominantTangentRuleOut();

                RaisePropertyChanged(nameof(TangentRuleIn));
                RaisePropertyChanged(nameof(TangentRuleOut));
                RaisePropertyChanged(nameof(IAnimationKeyframeDataModel.ChannelData));
            }
            else if (e.PropertyName == "Hidden")
            {
                RaisePropertyChanged("Hidden");
            }
        }

        #region IDisposable Support
        private bool _disposedValue = false;

        protected override void Dispose(bool disposing)
        {
            // Detaches from the keyframe only once, then defers to the base class.
            if (!_disposedValue)
            {
                if (disposing)
                {
                    // Dispose of managed state (managed objects).
                    keyframe.PropertyChanged -= KeyframeDataModelPropertyChanged;
                }

                _disposedValue = true;
            }

            base.Dispose(disposing);
        }


        #endregion


        private AnimationKeyframeTangentRule tangentRuleIn;

        public override AnimationKeyframeTangentRule TangentRuleIn
        {
            get { return tangentRuleIn; }
            set
            {
                if (tangentRuleIn == value)
                {
                    return;
                }
                tangentRuleIn = value;

                // A clone is changed and passed as a complete new ChannelData value, so the
                // model's current channel set is not altered in place.
                var channelSet = (AnimationKeyframeChannelSet)keyframe.ChannelData.Clone();

                channelSet.SetAllTangentRuleIn(tangentRuleIn);

                uiChanger.ChangeProperty(keyframe, nameof(IAnimationKeyframeDataModel.ChannelData), channelSet);
                RaiseThisPropertyChanged(nameof(TangentRuleIn));
            }
        }

        private AnimationKeyframeTangentRule tangentRuleOut;

        public override AnimationKeyframeTangentRule TangentRuleOut
        {
            get { return tangentRuleOut; }
            set
            {
                if (tangentRuleOut == value)
                {
                    return;
                }
                // Same steps as TangentRuleIn, applied to the outgoing tangents.
                tangentRuleOut = value;

                var channelSet = (AnimationKeyframeChannelSet)keyframe.ChannelData.Clone();

                channelSet.SetAllTangentRuleOut(tangentRuleOut);

                uiChanger.ChangeProperty(keyframe, nameof(IAnimationKeyframeDataModel.ChannelData), channelSet);
                RaiseThisPropertyChanged(nameof(TangentRuleOut));
            }
        }

        public override bool Hidden
        {
            get { return keyframe.Hidden; }
            set
            {
                // There is no local field here; the getter reads the model, and the model's own
                // Hidden notification is raised again by the handler.
                if (keyframe.Hidden == value)
                {
                    return;
                }

                uiChanger.ChangeProperty(keyframe, nameof(keyframe.Hidden), value);
                RaiseThisPropertyChanged(nameof(Hidden));
            }
        }
    }
}
