/*
 * Edits a selection of keyframe view models as one, showing each shared value only when every
 * selected keyframe agrees and null otherwise. AddKeyframeToEdit and RemoveKeyframeFromEdit
 * subscribe to each keyframe's PropertyChanged and recompute the shared values through
 * InitializeProperties; removing the last keyframe resets them instead. A non-null value set from
 * the UI is pushed to every matching keyframe: frame time and tangent rules through keyframe
 * properties, tension and ease as cloned channel sets through UiChanger. Camera-switch editing is
 * offered only when exactly one camera-switch keyframe is selected, using a camera list rebuilt
 * from the project.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Daldarix.Common.Base.Animation;
using Daldarix.Common.Base.Maths;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.LorbeTra.Manipulate.Interfaces;

#endregion

namespace Daldarix.Common.Animation.AnimationApplicationLayer.ViewModels;

[Obfuscation(Exclude = true)]
public class KeyframeEditorViewModel : BaseEditorViewModel<IAnimationKeyframeDataModel>
{
  private readonly IAnimationDataProvider _dataProvider;
  private readonly List<IKeyframeViewModel> keyframeViewModels;
  /// <summary>
  /// Set only while the FrameTime setter pushes to the keyframes, so OnKeyframePropertyChanged
  /// ignores the echoed events instead of recomputing FrameTime from a partly updated selection.
  /// </summary>
  private bool isInternalPropertyChange;
  private bool isFrameTimeEditingEnabled;
  private bool _isCameraSwitchEditingEnabled;
  private bool _isCameraSwitchingControlVisible;
  private bool allKeyframesAreChannelSetKeyframes;
  /// <summary>
  /// For these nullable fields, null means the selection disagrees or is empty.
  /// </summary>
  private double? frameTime;
  private AnimationKeyframeTangentRule? tangentRuleIn;
  private AnimationKeyframeTangentRule? tangentRuleOut;
  private float? tensionIn;
  private float? tensionOut;
  private float? easeIn;
  private float? easeOut;

  public KeyframeEditorViewModel(IUiChanger uiChanger, IAnimationDataProvider dataProvider) : base(uiChanger)
  {
    _dataProvider = dataProvider;
    keyframeViewModels = new List<IKeyframeViewModel>();
    CameraCollection = new ObservableCollection<CameraNode>();
    // Every value of the enum, offered as choices for the tangent rule pickers.
    TangentRules = Enum.GetValues(typeof(AnimationKeyframeTangentRule)).Cast<AnimationKeyframeTangentRule>().ToList();
  }

  public int EditCount => keyframeViewModels.Count;

  public bool IsFrameTimeEditingEnabled
  {
    get => isFrameTimeEditingEnabled;
    private set
    {
      if (isFrameTimeEditingEnabled == value) return;
      isFrameTimeEditingEnabled = value;
      RaiseThisPropertyChanged();
    }
  }

  public bool IsCameraSwitchEditingEnabled
  {
    get => _isCameraSwitchEditingEnabled;
    // Unlike IsFrameTimeEditingEnabled there is no equality check, so every assignment raises a
    // notification.
    set
    {
      _isCameraSwitchEditingEnabled = value;
      RaiseThisPropertyChanged();
    }
  }

  public bool IsCameraSwitchingControlVisible
  {
    get => _isCameraSwitchingControlVisible;
    set
    {
      _isCameraSwitchingControlVisible = value;
      RaiseThisPropertyChanged();
    }
  }

  public ObservableCollection<CameraNode> CameraCollection { get; }

  public CameraNode CurrentCamera
  {
    get
    {
      // Looks only at the first camera-switch keyframe in the selection.
      if (!CameraCollection.Any() || !keyframeViewModels.OfType<CameraSwitchKeyframeVm>().Any()) return null;
      var cameraSwitchKeyframe = keyframeViewModels.OfType<CameraSwitchKeyframeVm>().First();
      // Returns null if the keyframe's target camera is not in CameraCollection, e.g. when that camera
      // is no longer part of the project.
      return CameraCollection.FirstOrDefault(node => node.CameraDataModel == cameraSwitchKeyframe.CameraToSwitch);
    }
    set
    {
      if (value == null) return;
      // Writes to the first camera-switch keyframe only; First throws InvalidOperationException
      // when the selection holds none.
      keyframeViewModels.OfType<CameraSwitchKeyframeVm>().First().CameraToSwitch = value.CameraDataModel;
      RaiseThisPropertyChanged();
    }
  }

  public bool AllKeyframesAreChannelSetKeyframes
  {
    get => allKeyframesAreChannelSetKeyframes;
    private set
    {
      allKeyframesAreChannelSetKeyframes = value;
      RaiseThisPropertyChanged();
    }
  }

  public double? FrameTime
  {
    get => frameTime;
    set
    {
      // Nullable equality treats null == null as equal; assigning null clears the display without
      // touching any keyframe.
      if (frameTime == value) return;
      frameTime = value;
      if (frameTime.HasValue)
      {
        isInternalPropertyChange = true;
        foreach (var item in keyframeViewModels) item.FrameTime = frameTime.Value;
        isInternalPropertyChange = false;
      }

      RaiseThisPropertyChanged();
    }
  }

  public IEnumerable<AnimationKeyframeTangentRule> TangentRules { get; private set; }

  public AnimationKeyframeTangentRule? TangentRuleIn
  {
    get => tangentRuleIn;
    set
    {
      if (tangentRuleIn == value) return;
      tangentRuleIn = value;
      // Tangent rules are set on the keyframe view model directly, not through UiChanger;
      // keyframes that are not channel sets are skipped.
      if (tangentRuleIn.HasValue)
        foreach (var item in keyframeViewModels)
          if (item is IChannelSetKeyframeViewModel viewModel)
            viewModel.TangentRuleIn = value.Value;
      RaiseThisPropertyChanged();
    }
  }

  public AnimationKeyframeTangentRule? TangentRuleOut
  {
    get => tangentRuleOut;
    set
    {
      if (tangentRuleOut == value) return;
      tangentRuleOut = value;
      if (tangentRuleOut.HasValue)
        foreach (var item in keyframeViewModels)
          if (item is IChannelSetKeyframeViewModel viewModel)
            viewModel.TangentRuleOut = value.Value;
      RaiseThisPropertyChanged();
    }
  }

  public float? TensionIn
  {
    get => tensionIn;
    set
    {
      if (tensionIn == value) return;
      tensionIn = value;
      if (tensionIn.HasValue)
        foreach (var item in keyframeViewModels)
          if (item is IChannelSetKeyframeViewModel viewModel)
          {
            var dataModel = viewModel.AnimationKeyframeDataModel;
            // Each keyframe gets a cloned channel set that is then assigned through UiChanger, so
            // the change goes through the data model's ChannelData property rather than mutating
            // the existing instance in place. Each change re-reads tensionIn from a selection that
            // is only partly updated, so value is pushed rather than the field.
            var dataModelClone = (AnimationKeyframeChannelSet)dataModel.ChannelData.Clone();
            dataModelClone.SetAllTensionIn(value.Value);
            UiChanger.ChangeProperty(dataModel, "ChannelData", dataModelClone);
          }

      RaiseThisPropertyChanged();
    }
  }

  public float? TensionOut
  {
    get => tensionOut;
    set
    {
      if (tensionOut == value) return;
      tensionOut = value;
      if (tensionOut.HasValue)
        foreach (var item in keyframeViewModels)
          if (item is IChannelSetKeyframeViewModel viewModel)
          {
            var dataModel = viewModel.AnimationKeyframeDataModel;
            var dataModelClone = (AnimationKeyframeChannelSet)dataModel.ChannelData.Clone();
            // Same clone-and-assign pattern as TensionIn, applied to every channel's out tension.
            dataModelClone.SetAllTensionOut(value.Value);
            UiChanger.ChangeProperty(dataModel, "ChannelData", dataModelClone);
          }

      RaiseThisPropertyChanged();
    }
  }

  public float? EaseIn
  {
    get => easeIn;
    set
    {
      if (easeIn == value) return;
      easeIn = value;
      if (easeIn.HasValue)
        foreach (var item in keyframeViewModels)
          if (item is IChannelSetKeyframeViewModel viewModel)
          {
            var dataModel = viewModel.AnimationKeyframeDataModel;
            var dataModelClone = (AnimationKeyframeChannelSet)dataModel.ChannelData.Clone();
            dataModelClone.SetAllEaseIn(value.Value);
            UiChanger.ChangeProperty(dataModel, "ChannelData", dataModelClone);
          }

      RaiseThisPropertyChanged();
    }
  }

  public float? EaseOut
  {
    get => easeOut;
    set
    {
      if (easeOut == value) return;
      easeOut = value;
      if (easeOut.HasValue)
        foreach (var item in keyframeViewModels)
          if (item is IChannelSetKeyframeViewModel viewModel)
          {
            var dataModel = viewModel.AnimationKeyframeDataModel;
            var dataModelClone = (AnimationKeyframeChannelSet)dataModel.ChannelData.Clone();
            dataModelClone.SetAllEaseOut(value.Value);
            UiChanger.ChangeProperty(dataModel, "ChannelData", dataModelClone);
          }

      RaiseThisPropertyChanged();
    }
  }

  public void AddKeyframeToEdit(IKeyframeViewModel keyframe)
  {
    // No duplicate check: adding the same keyframe twice lists it twice and subscribes the handler
    // twice, and RemoveKeyframeFromEdit undoes one of each.
    keyframe.PropertyChanged += OnKeyframePropertyChanged;
    keyframeViewModels.Add(keyframe);
    // Recomputes every shared value over the whole selection after each addition.
    InitializeProperties();
  }

  public void RemoveKeyframeFromEdit(IKeyframeViewModel keyframe)
  {
    // A keyframe not in the selection is ignored.
    if (!keyframeViewModels.Contains(keyframe)) return;
    keyframe.PropertyChanged -= OnKeyframePropertyChanged;
    keyframeViewModels.Remove(keyframe);
    // InitializeProperties calls First, so an empty selection must go to ResetAllProperties
    // instead.
    if (keyframeViewModels.Count > 0)
      InitializeProperties();
    else
      ResetAllProperties();
  }

  public void RemoveAllKeyframesFromEdit()
  {
    foreach (var item in keyframeViewModels) item.PropertyChanged -= OnKeyframePropertyChanged;
    keyframeViewModels.Clear();
    ResetAllProperties();
  }

  protected override void InitializeProperties()
  {
    var firstKeyframeViewModel = keyframeViewModels.First();
    var tmpFrameTime = firstKeyframeViewModel.FrameTime;
    // Written to the field, not the property, so the agreed value is shown without the setter
    // pushing it back to every keyframe; each frame time is checked against the first with
    // tolerance 0.1.
    frameTime = keyframeViewModels.Select(x => x.FrameTime).All(x => MathHelpers.IsWithinEpsilon(x, tmpFrameTime, 0.1f))
      ? tmpFrameTime
      : null;
    // Frame time can be edited only when the selection shares one.
    isFrameTimeEditingEnabled = FrameTime.HasValue;
    // Channel values are refreshed only when the first selected keyframe is a
    // ChannelSetKeyframeViewModel; otherwise these fields keep their earlier values.
    if (firstKeyframeViewModel is ChannelSetKeyframeViewModel channelSetKeyframeViewModel)
    {
      var dataModelChannelSet =
        (AnimationKeyframeChannelSet)channelSetKeyframeViewModel.AnimationKeyframeDataModel.ChannelData;
      // Tangent rules are compared on the view models, while tension and ease below are compared
      // on each keyframe's channel-set data.
      tangentRuleIn = GetInitialViewModelPropertyValue(channelSetKeyframeViewModel.TangentRuleIn,
        x => x.TangentRuleIn);
      tangentRuleOut = GetInitialViewModelPropertyValue(channelSetKeyframeViewModel.TangentRuleOut,
        x => x.TangentRuleOut);
      tensionIn =
        GetInitialPropertyValue(dataModelChannelSet.GetPredominantTensionIn(),
          x => x.GetPredominantTensionIn());
      tensionOut =
        GetInitialPropertyValue(dataModelChannelSet.GetPredominantTensionOut(),
          x => x.GetPredominantTensionOut());
      easeIn =
        GetInitialPropertyValue(dataModelChannelSet.GetPredominantEaseIn(), x => x.GetPredominantEaseIn());
      easeOut =
        GetInitialPropertyValue(dataModelChannelSet.GetPredominantEaseOut(), x => x.GetPredominantEaseOut());
      RaisePropertyChanged(() => TangentRuleIn);
      RaisePropertyChanged(() => TangentRuleOut);
      RaisePropertyChanged(() => TensionIn);
      RaisePropertyChanged(() => TensionOut);
      RaisePropertyChanged(() => EaseIn);
      RaisePropertyChanged(() => EaseOut);
    }

    AllKeyframesAreChannelSetKeyframes = keyframeViewModels.All(keyframe => keyframe is IChannelSetKeyframeViewModel);
    // The picker shows when every selected keyframe is a camera switch, but can be edited only
    // when exactly one is selected.
    IsCameraSwitchingControlVisible = keyframeViewModels.All(vm => vm is CameraSwitchKeyframeVm);
    IsCameraSwitchEditingEnabled = IsCameraSwitchingControlVisible && keyframeViewModels.Count == 1;
    if (IsCameraSwitchEditingEnabled)
    {
      // Rebuilt on each initialization from all ICameraDataModel nodes in the project traversal,
      // so the list follows the current project.
      CameraCollection.Clear();
      foreach (var cameraDataModel in _dataProvider.Project.Traverse().OfType<ICameraDataModel>())
        CameraCollection.Add(new CameraNode(cameraDataModel));
      // Raised after the list is rebuilt because the getter looks the camera up in
      // CameraCollection.
      RaisePropertyChanged(() => CurrentCamera);
    }

    RaisePropertyChanged(() => FrameTime);
    RaisePropertyChanged(() => IsFrameTimeEditingEnabled);
    RaisePropertyChanged(() => EditCount);
  }

  protected override void ResetAllProperties()
  {
    // Goes through the setters so each raises its notification; with null they push nothing to
    // keyframes.
    FrameTime = null;
    TangentRuleIn = null;
    TangentRuleOut = null;
    TensionIn = null;
    TensionOut = null;
    EaseIn = null;
    EaseOut = null;
    AllKeyframesAreChannelSetKeyframes = false;
    IsCameraSwitchingControlVisible = false;
    IsCameraSwitchEditingEnabled = false;
  }

  /// <summary>
  /// Returns tmpValue only if every channel-set keyframe's selected value equals it exactly, else
  /// null; other keyframes are ignored. Example: predominant tensions 0.5, 0.5 and 0.3 give 0.5
  /// against 0.3, so the result is null.
  /// </summary>
  protected T? GetInitialPropertyValue<T>(T tmpValue,
    Func<AnimationKeyframeChannelSet, T> selectFunc) where T : struct
  {
    return keyframeViewModels.OfType<IChannelSetKeyframeViewModel>()
      .Select(keyframe => (AnimationKeyframeChannelSet)keyframe.AnimationKeyframeDataModel.ChannelData).ToList()
      .Select(selectFunc).All(x => x.Equals(tmpValue))
      ? tmpValue
      : null;
  }

  /// <summary>
  /// Same agreement check as GetInitialPropertyValue, but over ChannelSetKeyframeViewModel
  /// properties rather than channel-set data.
  /// </summary>
  protected T? GetInitialViewModelPropertyValue<T>(T tmpValue,
    Func<ChannelSetKeyframeViewModel, T> selectFunc) where T : struct
  {
    return keyframeViewModels.OfType<ChannelSetKeyframeViewModel>().Select(selectFunc).All(x => x.Equals(tmpValue))
      ? tmpValue
      : null;
  }

  private void OnKeyframePropertyChanged(object sender, PropertyChangedEventArgs e)
  {
    // Ignores the events raised while the FrameTime setter pushes to the selection.
    if (isInternalPropertyChange) return;
    switch (e.PropertyName)
    {
      case "FrameTime":
        var tmpFrameTime = keyframeViewModels.First().FrameTime;
        // Goes through the setter, so an agreed time is pushed back to all keyframes with the
        // guard set; a null result pushes nothing.
        FrameTime = keyframeViewModels.Select(x => x.FrameTime).All(x => MathHelpers.IsWithinEpsilon(x, tmpFrameTime, 0.1f))
          ? tmpFrameTime
          : null;
        // Set through the field, so no notification is raised for IsFrameTimeEditingEnabled here.
        isFrameTimeEditingEnabled = FrameTime.HasValue;
        break;
      case "ChannelData":
      {
        // Values are refreshed from the first channel-set keyframe and kept only if the rest of
        // the selection agrees.
        var firstKeyframeViewModel = keyframeViewModels.OfType<ChannelSetKeyframeViewModel>().First();
        var dataModelChannelSet = (AnimationKeyframeChannelSet)firstKeyframeViewModel.AnimationKeyframeDataModel.ChannelData;
        tangentRuleIn = GetInitialViewModelPropertyValue(firstKeyframeViewModel.TangentRuleIn, x => x.TangentRuleIn);
        tangentRuleOut = GetInitialViewModelPropertyValue(firstKeyframeViewModel.TangentRuleOut, x => x.TangentRuleOut);
        tensionIn = GetInitialPropertyValue(dataModelChannelSet.GetPredominantTensionIn(), x => x.GetPredominantTensionIn());
        tensionOut = GetInitialPropertyValue(dataModelChannelSet.GetPredominantTensionOut(), x => x.GetPredominantTensionOut());
        easeIn = GetInitialPropertyValue(dataModelChannelSet.GetPredominantEaseIn(), x => x.GetPredominantEaseIn());
        easeOut = GetInitialPropertyValue(dataModelChannelSet.GetPredominantEaseOut(), x => x.GetPredominantEaseOut());
        RaisePropertyChanged(() => TangentRuleIn);
        RaisePropertyChanged(() => TangentRuleOut);
        RaisePropertyChanged(() => TensionIn);
        RaisePropertyChanged(() => TensionOut);
        RaisePropertyChanged(() => EaseIn);
        RaisePropertyChanged(() => EaseOut);

        break;
      }
      case "CameraToSwitch":
      {
        var keyFrame = keyframeViewModels.OfType<CameraSwitchKeyframeVm>().FirstOrDefault();
        var currentNode = keyFrame == null
          ? null
          : CameraCollection.FirstOrDefault(n => n.CameraDataModel == keyFrame.CameraToSwitch);
        // Mirrors a camera change made elsewhere into the picker; an unlisted camera yields null,
        // which the setter ignores.
        CurrentCamera = currentNode;
        break;
      }
    }
  }
}

/// <summary>
/// Wraps a camera data model for the camera picker; nodes are matched to keyframes by comparing
/// CameraDataModel, not by node identity.
/// </summary>
public class CameraNode
{
  public CameraNode(ICameraDataModel cameraDataModel)
  {
    CameraDataModel = cameraDataModel;
  }

  public ICameraDataModel CameraDataModel { get; }

  /// <summary>
  /// Read from the data model on each access.
  /// </summary>
  public string Name => CameraDataModel.Name;
}
