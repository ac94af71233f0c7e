/*
 * View model over a keyframed animation data model that relays the model's changes to bindings and
 * routes edits back through the UI changer. Assigning KeyframedAnimationDataModel moves the event
 * subscriptions from the old model to the new one, replays the new model's existing keyframes
 * through the collection-changed handler, and refreshes the derived properties. Later property
 * changes on the model are forwarded under view-model property names. Disposal clears the model so
 * its handlers are detached before the base class disposes.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Daldarix.Common.Base.Types.Interfaces;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Manipulate.Interfaces;

namespace Daldarix.Common.Animation.AnimationApplicationLayer.ViewModels
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public class KeyframeAnimationViewModel : AKeyframeAnimationVm, IKeyframeAnimationViewModel, IAnimationViewModel,
        ISelectable, INotifyPropertyChanged, IDisposable
    {
        private readonly IAnimationDataProvider dataProvider;
        /// <summary>
        /// Assign this through KeyframedAnimationDataModel rather than directly, so that handlers
        /// are always attached and detached in pairs.
        /// </summary>
        private IKeyframedAnimationDataModel keyframedAnimationDataModel;
        private bool _disposedValue;

        public KeyframeAnimationViewModel(IDocumentBaseContext documentContext, IUiChanger uiChanger,
            IFrameQueueing frameQueueing, IAnimationDataProvider dataProvider,
            IAnimationTimelineViewModel timelineViewModel) : base(documentContext, uiChanger, frameQueueing,
            timelineViewModel)
        {
            this.dataProvider = dataProvider;
        }

        public override IAnimationDataModel AnimationDataModel => keyframedAnimationDataModel;

        public override IAnimatableDataModel AnimatableDataModel
        {
            get
            {
                // Walks the whole project tree on every read and returns the first animatable that
                // owns this animation, or null when no owner is found.
                return dataProvider.Project.Traverse().OfType<IAnimatableDataModel>()
                    .FirstOrDefault(x => x.Animations.Contains(keyframedAnimationDataModel));
            }
        }

        public IKeyframedAnimationDataModel KeyframedAnimationDataModel
        {
            get => keyframedAnimationDataModel;
            set
            {
                // Detaching from the previous model stops it from raising events into this view
                // model after it has been replaced.
                if (keyframedAnimationDataModel != null)
                {
                    keyframedAnimationDataModel.PropertyChanged -= DataModelPropertyChanged;
                    keyframedAnimationDataModel.AnimationKeyframes.CollectionChanged -=
                        ImmediateKeyframesCollectionChanged;
                }

                keyframedAnimationDataModel = value;
                if (keyframedAnimationDataModel != null)
                {
                    keyframedAnimationDataModel.PropertyChanged += DataModelPropertyChanged;
                    keyframedAnimationDataModel.AnimationKeyframes.CollectionChanged +=
                        ImmediateKeyframesCollectionChanged;
                    // Existing keyframes are replayed as a single Add so the handler treats them
                    // the same as keyframes added later; the collection must implement IList for
                    // this cast to succeed.
                    ImmediateKeyframesCollectionChanged(this,
                        new System.Collections.Specialized.NotifyCollectionChangedEventArgs(
                            System.Collections.Specialized.NotifyCollectionChangedAction.Add,
                            (System.Collections.IList)keyframedAnimationDataModel.AnimationKeyframes));
                }

                // These notifications are raised even when the value is null, so bindings also
                // refresh to the empty state.
                RaisePropertyChanged(nameof(AnimationDataModel));
                RaisePropertyChanged(nameof(AnimationType));
                RaisePropertyChanged(nameof(AllowRibbonToggle));
                RaisePropertyChanged(nameof(PathStart));
                RaisePropertyChanged(nameof(PathDuration));
            }
        }

        public override bool AllowRibbonToggle
        {
            get
            {
                if (keyframedAnimationDataModel == null ||
                    !keyframedAnimationDataModel.AnimationKeyframes.Any())
                {
                    return false;
                }

                // Only the first keyframe's channels are checked; an id such as "PositionX" makes
                // this true.
                return keyframedAnimationDataModel.AnimationKeyframes.ElementAt(0).ChannelData.GetChannelIds().Any(
                    channelId => channelId.StartsWith("Position"));
            }
        }

        public float LoopEndSegmentLength
        {
            // Assumes a model has been assigned, because the model is dereferenced without a null
            // check.
            get => keyframedAnimationDataModel.LoopEndSegmentLength;
            set
            {
                // An unchanged value returns early, so no change is pushed through UiChanger and
                // no notification is raised.
                if (keyframedAnimationDataModel.LoopEndSegmentLength == value)
                {
                    return;
                }

                // The name passed here is the view-model property name, so the data model's
                // property must use the same name.
                UiChanger.ChangeProperty(keyframedAnimationDataModel, nameof(LoopEndSegmentLength), value);
                RaiseThisPropertyChanged(nameof(LoopEndSegmentLength));
            }
        }

        public override bool EnableQuaternionRotation
        {
            get => keyframedAnimationDataModel.EnableQuaternionRotation;
            set
            {
                if (keyframedAnimationDataModel.EnableQuaternionRotation == value)
                {
                    return;
                }

                UiChanger.ChangeProperty(keyframedAnimationDataModel, nameof(EnableQuaternionRotation), value);
                RaiseThisPropertyChanged(nameof(EnableQuaternionRotation));
            }
        }

        /// <summary>
        /// Translates model property names into view-model names: "Active" becomes IsVisible and
        /// "RibbonEnabled" becomes ShowRibbonInViewport. Other names are passed on unchanged, and
        /// unlisted names are ignored.
        /// </summary>
        private void DataModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Name")
            {
                RaisePropertyChanged(nameof(Name));
            }
            else if (e.PropertyName == "Active")
            {
                RaisePropertyChanged(nameof(IsVisible));
            }
            else if (e.PropertyName == "RibbonEnabled")
            {
                RaisePropertyChanged(nameof(ShowRibbonInViewport));
            }
            else if (e.PropertyName.Equals(nameof(ElementColor)))
            {
                RaisePropertyChanged(nameof(ElementColor));
            }
            else if (e.PropertyName == nameof(LoopEndSegmentLength))
            {
                RaisePropertyChanged(nameof(LoopEndSegmentLength));
            }
            else if (e.PropertyName == nameof(EnableQuaternionRotation))
            {
                RaisePropertyChanged(nameof(EnableQuaternionRotation));
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    // Going through the setter with null detaches both handlers and raises the
                    // refresh notifications.
                    KeyframedAnimationDataModel = null;
                }

                // The flag makes later calls skip the cleanup, but the base Dispose still runs on
                // every call.
                _disposedValue = true;
            }

            base.Dispose(disposing);
        }
    }
}
