/*
 * Shows a render processor's status by wrapping its status data model. Setters write through to
 * the model and raise change notices. Each change the model reports is forwarded under the same
 * name, together with dependent properties. TimeToCompletion estimates the remaining time from the
 * elapsed time and the percentage progress.
 */
using Daldarix.Cloud.Common;
using Daldarix.Common.DataModel.RenderJob;
using Daldarix.Common.Interfaces;
using System;
using System.ComponentModel;
using Daldarix.Common.Base.General;
using Daldarix.LocalizationResources.CommonResources;
using Daldarix.LocalizationResources.RenderingResources;
using Daldarix.Common.Base.ExtensionMethods;

namespace Daldarix.Rendering.ApplicationLayer.RenderJob
{
  public class VizProcessorStatusVm : ViewModels.BaseViewModel
  {
    private IVizProcessorStatusDm _dataModel;

    public VizProcessorStatusVm(IVizProcessorStatusDm dataModel)
    {
      // The model must be a VizProcessorStatusDm, because the subscription below casts to it and
      // throws otherwise.
      _dataModel = dataModel;
      ((VizProcessorStatusDm)_dataModel).PropertyChanged += DataModelOnPropertyChanged;
    }

    /// <summary>
    /// Besides forwarding the name itself, elapsed-time changes also refresh TimeToCompletion, and
    /// progress changes also refresh FramesRendered.
    /// </summary>
    private void DataModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      RaisePropertyChanged(e.PropertyName);
      if (e.PropertyName == nameof(VizProcessorStatusDm.ElapsedTime))
        RaisePropertyChanged(nameof(TimeToCompletion));
      if(e.PropertyName == nameof(VizProcessorStatusDm.Progress))
        RaisePropertyChanged(nameof(FramesRendered));
    }

    public IVizProcessorStatusDm DataModel
    {
      get { return _dataModel; }
      // Replacing the model raises no notification and leaves the subscription on the previous
      // model.
      set { _dataModel = value; }
    }

    public int Progress
    {
      get { return _dataModel.Progress; }
      set
      {
        _dataModel.Progress = value;
        RaiseThisPropertyChanged(nameof(Progress));
      }
    }

    public JobStatus JobStatus
    {
      get { return _dataModel.JobStatus; }
      set
      {
        _dataModel.JobStatus = value;
        RaiseThisPropertyChanged(nameof(JobStatus));
      }
    }

    public TimeSpan ElapsedTime
    {
      get { return _dataModel.ElapsedTime; }
      set
      {
        _dataModel.ElapsedTime = value;
        RaiseThisPropertyChanged(nameof(ElapsedTime));
        RaisePropertyChanged(nameof(TimeToCompletion));
      }
    }

    public TimeSpan TimeRemaining
    {
      get { return DataModel.TimeRemaining; }
    }

    /// <summary>
    /// Progress is treated as a percentage. At or below 0.01 with fewer than 100 frames rendered,
    /// the text shows the calculating message; with 100 or more frames, it is empty. Otherwise
    /// remaining = elapsed × (1 − p/100) / (p/100). For example, 60 s elapsed at 25 gives 60 × 0.75
    /// / 0.25 = 180 s, formatted with ToNeatString.
    /// </summary>
    public string TimeToCompletion
    {
      get
      {
        if (DataModel.Progress <= 0.01f && FramesRendered < 100)
          return RenderingOptionsResource.ROVM_Calculating_Text;
        return double.IsNaN(DataModel.Progress) || DataModel.Progress <= 0.01 ? string.Empty : TimeSpan.FromMilliseconds((ElapsedTime.TotalMilliseconds * ((1 - DataModel.Progress / 100d) / (DataModel.Progress / 100d)))).ToNeatString();
      }
    }

    public int FramesRendered
    {
      get { return _dataModel.FramesRendered; }
      set
      {
        _dataModel.FramesRendered = value;
        RaiseThisPropertyChanged(nameof(FramesRendered));
      }
    }

    public int AnimationFramesCompleted
    {
      get { return _dataModel.AnimationFramesCompleted; }
      set
      {
        _dataModel.AnimationFramesCompleted = value;
        RaiseThisPropertyChanged(nameof(AnimationFramesCompleted));
      }
    }

    public bool UnknownStatus
    {
      get { return _dataModel.UnknownStatus; }
      set
      {
        _dataModel.UnknownStatus = value;
        RaiseThisPropertyChanged(nameof(UnknownStatus));
      }
    }

    public string UnknownStatusString
    {
      // Shows the localized unknown text while UnknownStatus is set, and is empty otherwise.
      get { return UnknownStatus ? CommonResource.C_Unknown : String.Empty; }
    }
  }
}
