/*
 * Keyframe view for camera-switch data models. It exposes the camera to switch to and the hidden
 * flag, writing both into the data model through IUiChanger. Data-model changes to Time, Camera
 * and Hidden are passed back as FrameTime updates or property notifications.
 */
using System.ComponentModel;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.LorbeTra.Manipulate.Interfaces;
// ReSharper disable ExplicitCallerInfoArgument

namespace Daldarix.Common.Animation.AnimationApplicationLayer.ViewModels;

public class CameraSwitchKeyframeVm : GroupedAnimationKeyframeVm
{
    private readonly IUiChanger _uiChanger;

    public CameraSwitchKeyframeVm(IUiChanger uiChanger) : base(uiChanger)
    {
        _uiChanger = uiChanger;
    }

    public ICameraDataModel CameraToSwitch
    {
        get
        {
            // Reads through the concrete CameraSwitchKeyframeDm type, so KeyFrame must hold one.
            return ((CameraSwitchKeyframeDm)KeyFrame).Camera;
        }
        set
        {
            // Assigning the same camera is a no-op, so no change goes through the UI changer.
            if (((CameraSwitchKeyframeDm)KeyFrame).Camera == value)
            {
                return;
            }
            // The write goes through the UI changer instead of straight to the data model, and the
            // notification follows it.
            _uiChanger.ChangeProperty(KeyFrame, "Camera", value);
            RaiseThisPropertyChanged();
        }
    }

    public override bool Hidden
    {
        get { return KeyFrame.Hidden; }
        set
        {
            if (KeyFrame.Hidden == value)
            {
                return;
            }
            _uiChanger.ChangeProperty(KeyFrame, "Hidden", value);
            RaiseThisPropertyChanged();
        }
    }

    /// <summary>
    /// Replaces the base handler instead of calling it, so the Time case is handled again here.
    /// </summary>
    protected override void DataModelPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName.Equals("Time"))
        {
            FrameTime = KeyFrame.Time;
        }
        else if (e.PropertyName.Equals("Camera"))
        {
            RaisePropertyChanged("CameraToSwitch");
        }
        else if (e.PropertyName.Equals("Hidden"))
        {
            RaisePropertyChanged("Hidden");
        }
    }
}
