/*
 * Wraps one keyframe data model as a keyframe view and keeps the view's double FrameTime in step
 * with the model's float Time in both directions. The KeyFrame setter moves the change
 * subscription to the new model and copies its time. Later Time changes update FrameTime, and
 * FrameTime changes are written back through IUiChanger only when they differ as floats. The
 * owning animation's Guid is set after construction through SetAnimationGuid.
 */
using System;
using System.ComponentModel;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.LorbeTra.Manipulate.Interfaces;

// ReSharper disable ExplicitCallerInfoArgument

namespace Daldarix.Common.Animation.AnimationApplicationLayer.ViewModels;

public class GroupedAnimationKeyframeVm : AKeyframeViewModel
{
    private readonly IUiChanger _uiChanger;
    private Guid _animationGuid;
    private bool _disposedValue;
    /// <summary>
    /// The one subscribed data model; Guid, the handlers and OnFrameTimeChanged all read it, so
    /// KeyFrame must be set before they run.
    /// </summary>
    private IAnimationKeyframeDataModel _keyframe;

    public GroupedAnimationKeyframeVm(IUiChanger uiChanger)
    {
        _uiChanger = uiChanger;
    }

    /// <summary>
    /// Removes the data-model subscription once; later calls only reach base disposal.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (!_disposedValue)
        {
            if (disposing)
            {
                _keyframe.PropertyChanged -= DataModelPropertyChanged;
            }
            _disposedValue = true;
        }

        base.Dispose(disposing);
    }

    public override Guid Guid => KeyFrame.Guid;

    public override Guid AnimationGuid => _animationGuid;

    public IAnimationKeyframeDataModel KeyFrame
    {
        get { return _keyframe; }
        set
        {
            // The old model is unsubscribed first, so only the current model drives FrameTime.
            if (_keyframe != null)
            {
                _keyframe.PropertyChanged -= DataModelPropertyChanged;
            }
            _keyframe = value;
            _keyframe.PropertyChanged += DataModelPropertyChanged;
            FrameTime = _keyframe.Time;
            RaiseThisPropertyChanged();
        }
    }

    protected virtual void DataModelPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName.Equals("Time"))
        {
            FrameTime = KeyFrame.Time;
        }
    }

    protected override void OnFrameTimeChanged(double t)
    {
        // Compared as float because the model stores float: a FrameTime of 0.1 matches a stored
        // 0.1f after the cast, so nothing is written back, which ends the loop from Time to
        // FrameTime and back.
        if (KeyFrame.Time != (float)t)
        {
            _uiChanger.ChangeProperty(KeyFrame, "Time", (float)t);
        }
    }

    public void SetAnimationGuid(Guid animationGuid)
    {
        _animationGuid = animationGuid;
        // Raised by hand because the property has no setter of its own.
        RaisePropertyChanged(nameof(AnimationGuid));
    }
}
