/*
 * Base view model for animations whose timing is just a start and an end keyframe, both built in
 * the constructor and kept in one observable collection exposed as Frames. A derived class sets
 * the protected DataModel to hand one time-frame data model to both keyframes, after which
 * PathStart and PathDuration are read from their frame times. Time changes on either keyframe come
 * back through HandleKeyframeTimeChanging, which raises property notifications and forwards the
 * change as this animation's own events.
 */
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using System;

namespace Daldarix.Common.Animation.AnimationApplicationLayer.ViewModels
{
    /// <summary>
    /// Animations defined by a start and an end time frame.
    /// Baked animations are an example of such animations.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public abstract class ATimeFrameAnimationViewModel : AAnimationViewModel
    {
        private readonly CountableObservableCollection<IKeyframeViewModel> frames;

        private readonly TimeFrameKeyframeViewModel startFrame;
        private readonly TimeFrameKeyframeViewModel endFrame;

        private bool _disposedValue;

        public override event EventHandler<ValueChangingEventArgs<double>> KeyframeFrameTimeChanging;
        public override event EventHandler<ValueChangingEventArgs<double>> PathStartChanging;

        protected ATimeFrameAnimationViewModel(
            IDocumentBaseContext documentContext,
            IUiChanger uiChanger,
            IFrameQueueing frameQueueing,
            IAnimationTimelineViewModel timelineViewModel)
            : base(documentContext, uiChanger, frameQueueing, timelineViewModel)
        {
            frames = new CountableObservableCollection<IKeyframeViewModel>();

            startFrame = new TimeFrameKeyframeViewModel(uiChanger, true);

            frames.Add(startFrame);
            // Subscribed right after adding, so every time change on either keyframe reaches
            // HandleKeyframeTimeChanging; Dispose removes the same handler from both.
            startFrame.TimeChanging += HandleKeyframeTimeChanging;

            endFrame = new TimeFrameKeyframeViewModel(uiChanger, false);

            frames.Add(endFrame);
            endFrame.TimeChanging += HandleKeyframeTimeChanging;
        }

        protected override void Dispose(bool disposing)
        {
            // The flag makes a second Dispose skip the unsubscribe and keyframe disposal, while
            // base.Dispose still runs each time.
            if (!_disposedValue)
            {
                if (disposing)
                {
                    startFrame.TimeChanging -= HandleKeyframeTimeChanging;
                    endFrame.TimeChanging -= HandleKeyframeTimeChanging;

                    startFrame.Dispose();
                    endFrame.Dispose();
                }

                _disposedValue = true;
            }

            base.Dispose(disposing);
        }
        public override double PathStart
        {
            get => startFrame.FrameTime;
            set
            {
                if (startFrame.FrameTime == value)
                {
                    return;
                }
                // Moves the whole path rather than only the start: with start 10 and end 30,
                // setting 15 gives diff 5, so the keyframes become 15 and 35 and PathDuration
                // stays 20.
                var diff = value - startFrame.FrameTime;
                foreach (var kf in Frames)
                {
                    kf.FrameTime += diff;
                }
                RaiseThisPropertyChanged(nameof(PathStart));
            }
        }

        public override double PathDuration
        {
            get => endFrame.FrameTime - startFrame.FrameTime;
        }

        public override ICountableEnumerable<IKeyframeViewModel> Frames => frames;

        private void HandleKeyframeTimeChanging(object sender, ValueChangingEventArgs<double> e)
        {
            var kf = sender as TimeFrameKeyframeViewModel;
            RaisePropertyChanged(nameof(PathStart));

            // PathStart is announced for any keyframe, PathDuration only when the sending keyframe
            // reports IsCurrent, and PathStartChanging fires only for the start keyframe.
            if (kf.IsCurrent)
            {
                RaisePropertyChanged(nameof(PathDuration));
            }
            KeyframeFrameTimeChanging?.Invoke(this, e);
            if (sender == startFrame)
            {
                PathStartChanging?.Invoke(this, e);
            }
        }

        protected ITimeFrameDataModel DataModel
        {
            // Write-only; both keyframes get the same data model.
            set
            {
                startFrame.DataModel = value;
                endFrame.DataModel = value;
            }
        }
    }
}
