/*
 * Holds an animation's keyframe views in an observable list and derives the animation's start, end
 * and duration from their frame times. Keyframes enter through AddFrame or AddFrames and leave
 * through RemoveFrame. Changes to the data-model keyframe collection arrive through
 * ImmediateKeyframesCollectionChanged, which wraps each new data model in a view before adding it.
 * Each added view is subscribed for FrameTime changes, which re-raise PathStart, PathDuration and
 * PathEnd, and for FrameTimeChanging, which is forwarded outward. RemoveFrame and Dispose undo
 * those subscriptions. Setting PathStart moves every frame by one offset.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Manipulate.Interfaces;
// ReSharper disable ExplicitCallerInfoArgument

namespace Daldarix.Common.Animation.AnimationApplicationLayer.ViewModels;

public abstract class AKeyframeAnimationVm : AAnimationViewModel
{
    #region Fields
    /// <summary>
    /// Kept in insertion order, not time order, so StartFrame and EndFrame sort the list on every
    /// read.
    /// </summary>
    private readonly CountableObservableCollection<IKeyframeViewModel> _frames;

    private bool _disposedValue;
    /// <summary>
    /// True only while AddFrames runs, so each AddFrame skips its own notifications and one batch
    /// is raised at the end.
    /// </summary>
    private bool _isInternalChange;

    #endregion Fields

    #region Events

    /// <summary>
    /// Key frame frame time is about to change in response to
    /// path start or duration.
    /// </summary>
    public override event EventHandler<ValueChangingEventArgs<double>> KeyframeFrameTimeChanging;

    /// <summary>
    /// Path start is about to change.
    /// </summary>
    public override event EventHandler<ValueChangingEventArgs<double>> PathStartChanging;

    #endregion Events

    #region Construction

    protected AKeyframeAnimationVm(IDocumentBaseContext documentContext, IUiChanger uiChanger, IFrameQueueing frameQueueing, IAnimationTimelineViewModel timelineViewModel)
        : base(documentContext, uiChanger, frameQueueing, timelineViewModel)
    {
        _frames = new CountableObservableCollection<IKeyframeViewModel>();
    }

    /// <summary>
    /// Each keyframe view is unsubscribed and disposed once; the flag stops repeat work, and base
    /// disposal still runs on every call.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (!_disposedValue)
        {
            if (disposing)
            {
                foreach (var frame in _frames)
                {
                    frame.PropertyChanged -= KeyframeDataPropertyChanged;
                    frame.FrameTimeChanging -= KeyframeDataFrameTimeChanging;
                    frame.Dispose();
                }
            }

            _disposedValue = true;
        }

        base.Dispose(disposing);
    }

    #endregion Construction

    #region Properties

    /// <summary>
    /// Animation key frames.
    /// </summary>
    public override ICountableEnumerable<IKeyframeViewModel> Frames => _frames;

    /// <summary>
    /// Animation start frame.
    /// </summary>
    public IKeyframeViewModel StartFrame => _frames.OrderBy(f => f.FrameTime).FirstOrDefault();

    /// <summary>
    /// Animation end frame.
    /// </summary>
    public IKeyframeViewModel EndFrame => _frames.OrderBy(f => f.FrameTime).LastOrDefault();

    /// <inheritdoc />
    /// <summary>
    /// Animation start time.
    /// </summary>
    /// <remarks>Not persisted. Used for preview purposes only.</remarks>
    public override double PathStart
    {
        // With no keyframes the start reads as 0; the setter below does nothing without a frame.
        get { return StartFrame?.FrameTime ?? 0; }
        set
        {
            var start = StartFrame;
            // With no frames, or with an unchanged value, nothing happens and no event fires.
            if (start == null || start.FrameTime == value) return;
            // For example, with the start at 2.0 and a new value of 5.0, the offset is 3.0, so
            // frames at 2, 4 and 7 become 5, 7 and 10 and PathDuration stays 5.
            var move = (value - start.FrameTime);
            var e = new ValueChangingEventArgs<double>("PathStart", start.FrameTime, value);
            // Raised before any frame moves, carrying the old and new start times.
            PathStartChanging?.Invoke(this, e);
            foreach (var frame in Frames)
            {
                frame.FrameTime += move;
            }
            RaiseThisPropertyChanged();
        }
    }

    /// <inheritdoc />
    /// <summary>
    /// Animation duration in seconds.
    /// </summary>
    /// <remarks>Not persisted. Used for preview purposes only.</remarks>
    public override double PathDuration => (EndFrame?.FrameTime - StartFrame?.FrameTime) ?? 0;

    /// <summary>
    /// Animation end time.
    /// </summary>
    public double PathEnd => EndFrame?.FrameTime ?? 0;

    /// <summary>
    /// Camera-switch data models are checked first, whatever the animation type; other data models
    /// are wrapped according to this animation's concrete type, and any other combination throws.
    /// Each new view is given the animation Guid that is passed in.
    /// </summary>
    private IKeyframeViewModel CreateKeyframeViewModel(IAnimationKeyframeDataModel keyFrame, Guid guid)
    {
        if (keyFrame is ICameraSwitchKeyframeDm)
        {
            var keyFrameVm = new CameraSwitchKeyframeVm(UiChanger) { KeyFrame = keyFrame };
            keyFrameVm.SetAnimationGuid(guid);
            return keyFrameVm;
        }

        if (this is IKeyframeAnimationViewModel)
        {
            var keyFrameVm = new ChannelSetKeyframeViewModel(UiChanger) { AnimationKeyframeDataModel = keyFrame };
            keyFrameVm.SetAnimationGuid(guid);
            return keyFrameVm;
        }

        if (this is GroupedAnimationVm)
        {
            var keyFrameVm = new GroupedAnimationKeyframeVm(UiChanger) { KeyFrame = keyFrame };
            keyFrameVm.SetAnimationGuid(guid);
            return keyFrameVm;
        }
        throw new NotImplementedException("Implement it");
    }

    /// <summary>
    /// A new time on any keyframe can move the start, the end or the duration, so all three are
    /// raised; other property names are ignored.
    /// </summary>
    protected virtual void KeyframeDataPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == "FrameTime")
        {
            RaisePropertyChanged("PathStart");
            RaisePropertyChanged("PathDuration");
            RaisePropertyChanged("PathEnd");
        }
    }

    protected virtual void KeyframeDataFrameTimeChanging(object sender, ValueChangingEventArgs<double> e)
    {
        // Passes on the keyframe as sender rather than this animation, so listeners can tell which
        // frame is about to move.
        KeyframeFrameTimeChanging?.Invoke(sender, e);
    }

    /// <summary>
    /// Handles immediate keyframes observable collection changed event.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void ImmediateKeyframesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        // New items are handled before old items, so an event that carries both lists is processed
        // as an add followed by a remove.
        if (e.NewItems != null)
        {
            // Only items of the keyframe data model type are wrapped; the query runs lazily inside
            // the AddFrames loop.
            var keyframes = e.NewItems.OfType<IAnimationKeyframeDataModel>()
                             .Select(k => CreateKeyframeViewModel(k, Guid));
            AddFrames(keyframes);
        }
        if (e.OldItems != null)
        {
            foreach (var keyFrame in e.OldItems.OfType<IAnimationKeyframeDataModel>())
            {
                // Finds the view by matching its Guid against the removed data model's Guid.
                var frame = Frames.First(f => f.Guid == keyFrame.Guid);
                RemoveFrame(frame);
            }
        }
    }
    #endregion Properties

    #region Methods
    /// <summary>
    /// Adds keyframe to animation.
    /// </summary>
    /// <param name="keyFrame"></param>
    public virtual void AddFrame(IKeyframeViewModel keyFrame)
    {
        // These subscriptions are undone in RemoveFrame and Dispose.
        keyFrame.PropertyChanged += KeyframeDataPropertyChanged;
        keyFrame.FrameTimeChanging += KeyframeDataFrameTimeChanging;
        _frames.Add(keyFrame);
        // PathStart, PathDuration and PathEnd are calculated from this list
        // so consider it internal work not effecting the model
        if (_isInternalChange) return;
        RaisePropertyChanged("PathStart");
        RaisePropertyChanged("PathDuration");
        RaisePropertyChanged("PathEnd");
    }

    /// <summary>
    /// Adding three frames this way raises one set of three notifications instead of three sets.
    /// </summary>
    public virtual void AddFrames(IEnumerable<IKeyframeViewModel> keyFrames)
    {
        _isInternalChange = true;
        foreach (var kf in keyFrames)
        {
            AddFrame(kf);
        }
        // Reset before the final notifications, so later single AddFrame calls notify again.
        _isInternalChange = false;
        RaisePropertyChanged("PathStart");
        RaisePropertyChanged("PathDuration");
        RaisePropertyChanged("PathEnd");
    }

    /// <summary>
    /// Removes keyframe from animation.
    /// </summary>
    /// <param name="keyFrame"></param>
    public virtual void RemoveFrame(IKeyframeViewModel keyFrame)
    {
        keyFrame.PropertyChanged -= KeyframeDataPropertyChanged;
        keyFrame.FrameTimeChanging -= KeyframeDataFrameTimeChanging;
        // Unlike AddFrame, this always raises the derived properties.
        _frames.Remove(keyFrame);
        RaisePropertyChanged("PathStart");
        RaisePropertyChanged("PathDuration");
        RaisePropertyChanged("PathEnd");
    }
    #endregion Methods
}
