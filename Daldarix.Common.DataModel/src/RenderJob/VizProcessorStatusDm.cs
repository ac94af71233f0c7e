namespace Daldarix.Common.DataModel.RenderJob;

using System;
using System.Reflection;
using Daldarix.Cloud.Common;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Base.General;

/// <summary>
/// Class which contains meta data about the current status of the processor which is performing the render job.
/// </summary>
[Serializable]
[Obfuscation(Exclude = true)]
public class VizProcessorStatusDm : BindableObject, IVizProcessorStatusDm
{
    /// <summary>
    /// A new status reports NotStarted until the processor sets it.
    /// </summary>
    private JobStatus _jobStatus = JobStatus.NotStarted;

    private int _progress;

    /// <summary>
    /// Gets or sets the progress.
    /// </summary>
    public int Progress
    {
        // No range check is applied, so any int can be stored.
        get => _progress;
        set
        {
            _progress = value;
            this.RaiseThisPropertyChanged("Progress");
        }
    }

    /// <summary>
    /// Gets or sets the job status.
    /// </summary>
    public JobStatus JobStatus
    {
        get => _jobStatus;
        // Change events are raised on every set, even if the status is unchanged, unlike the time
        // properties below.
        set
        {
            _jobStatus = value;
            this.RaiseThisPropertyChanged("JobStatus");
        }
    }

    private TimeSpan _elapsedTime;

    /// <summary>
    /// Gets or sets the elapsed run time.
    /// </summary>
    public TimeSpan ElapsedTime
    {
        get => _elapsedTime;
        set
        {
            // The time values skip equal writes, so frequent periodic updates with the same value
            // raise no change events.
            if (_elapsedTime == value)
            {
                return;
            }
            _elapsedTime = value;
            this.RaiseThisPropertyChanged("ElapsedTime");
        }
    }

    private TimeSpan _timeRemaining;

    /// <summary>
    /// Gets or sets the remaining render time.
    /// </summary>
    public TimeSpan TimeRemaining
    {
        get => _timeRemaining;
        set
        {
            if (_timeRemaining == value)
            {
                return;
            }
            _timeRemaining = value;
            this.RaiseThisPropertyChanged("TimeRemaining");
        }
    }


    private int _framesRendered;

    /// <summary>
    /// Gets or sets the number of frames that have been rendered.
    /// </summary>
    public int FramesRendered
    {
        get => _framesRendered;
        set
        {
            _framesRendered = value;
            this.RaiseThisPropertyChanged("FramesRendered");
        }
    }

    /// <summary>
    /// Kept separate from FramesRendered and set independently; nothing here keeps the two in step.
    /// </summary>
    private int _animationFramesCompleted;

    /// <summary>
    /// Gets or sets AnimationFramesCompleted
    /// </summary>
    public int AnimationFramesCompleted
    {
        get => _animationFramesCompleted;
        set
        {
            _animationFramesCompleted = value;
            this.RaiseThisPropertyChanged("AnimationFramesCompleted");
        }
    }

    private bool _unknownStatus;

    /// <summary>
    /// Gets or sets whether the current status is known.
    /// </summary>
    public bool UnknownStatus
    {
        // A true value means the status is unknown, despite the summary wording.
        get => _unknownStatus;
        set
        {
            _unknownStatus = value;
            this.RaiseThisPropertyChanged("UnknownStatus");
        }
    }

    /// <summary>
    /// Left at the default value until set; VizJobInfoDm relies on this default to decide whether
    /// to seed it from the reference size.
    /// </summary>
    private Int2 _currentResolution;

    /// <summary>
    /// Gets or sets the current resolution of the render output.
    /// </summary>
    public Int2 CurrentResolution
    {
        get => _currentResolution;
        set
        {
            _currentResolution = value;
            this.RaiseThisPropertyChanged("CurrentResolution");
        }
    }
}
