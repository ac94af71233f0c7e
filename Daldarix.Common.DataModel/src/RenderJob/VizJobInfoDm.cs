namespace Daldarix.Common.DataModel.RenderJob;

using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Daldarix.Cloud.Common;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.RenderOutputSettings;
using Daldarix.RenderOutputSettings.Settings;
using System;

/// <summary>
/// Encapsulates information about a server render job 
/// </summary>
[Serializable]
[Obfuscation(Exclude = true)]
public class VizJobInfoDm : BaseDataModel, IVizJobInfoDm
{
    private const string VERSION = "1.0";

    /// <summary>
    /// Gets or sets the current job attempt number.  This value is set to 1 initially, and is incremented for each restart attempt if
    /// the job does not successfully complete
    /// </summary>
    public ushort CurrentJobAttemptNumber { get; set; }

    /// <summary>
    /// Set by the default constructor, so every instance starts with a status object.
    /// </summary>
    private IVizProcessorStatusDm _processorStatus;

    // Stores the date and time (should be in UTC) when the job is first submitted.  This value will not be updated when a job is restarted.
    private DateTime _originalSubmissionDate;

    /// <summary>
    /// Gets or sets the processor status.
    /// </summary>
    public IVizProcessorStatusDm ProcessorStatus
    {
        get => _processorStatus;
        set
        {
            _processorStatus = value;
            this.RaiseThisPropertyChanged("ProcessorStatus");
        }
    }

    // True if the job should be paused after rendering has completed, giving the user an opportunity
    // to retrieve the render results and make changes before resuming to postprocess
    public bool IsPausedForEditing { get; set; }

    /// <summary>
    /// Gets or sets Job id.
    /// </summary>
    public Guid JobId { get; set; }

    /// <summary>
    /// Gets or sets user name.
    /// </summary>
    public string UserName { get; set; }

    /// <summary>
    /// Gets or sets the job name.
    /// </summary>
    public string JobName { get; set; }

    /// <summary>
    /// Gets or sets the render job ouput settings.
    /// </summary>
    public IRenderOutputSettings RenderOutputSettings { get; set; } = new RenderOutputSettings();

    /// <summary>
    /// Gets or sets the device configuration.
    /// </summary>
    public IRenderDeviceConfiguration DeviceConfiguration { get; set; }

    // Gets or sets the date and time (should be in UTC) when the job is first submitted.  This value will not be updated when a job is restarted.
    public DateTime OriginalSubmissionDate
    {
        get => _originalSubmissionDate;
        set
        {
            _originalSubmissionDate = value;
            this.RaiseThisPropertyChanged("OriginalSubmissionDate");
        }
    }

    /// <summary>
    /// Gets final full output directory in which all render results will be stored
    /// </summary>
    [System.Xml.Serialization.XmlIgnore]
    public string FinalOutputDir => Path.Combine(this.RenderOutputSettings.OutputSettings.OutputFolder, this.RenderOutputSettings.OutputSettings.JobName);

    /// <summary>
    /// Gets or sets the server site URL
    /// </summary>
    public string ServerUrl { get; set; }

    /// <summary>
    /// Gets or sets the copied render save file name on the SiteRoot folder
    /// </summary>
    public string RenderSaveFileName { get; set; }

    /// <summary>
    /// Throws if ProcessorStatus has been set to null.
    /// </summary>
    public bool IsRunningJob => JobStatusState.IsRunningJob(ProcessorStatus.JobStatus);

    /// <summary>
    /// Only AddProcessorMetrics writes to this list and nothing shown reads it.
    /// </summary>
    private readonly List<ProcessorMetrics> processorMetrics = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="VizJobInfoDm"/> class.
    /// </summary>
    public VizJobInfoDm()
    {
        // Attempt numbers start at 1 rather than 0, so the first run already counts as attempt
        // one.
        this.CurrentJobAttemptNumber = 1;
        this.ProcessorStatus = new VizProcessorStatusDm();
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="VizJobInfoDm"/> class.
    /// </summary>
    /// <param name="userName">
    /// The user name.
    /// </param>
    /// <param name="jobId">
    /// A Guid uniquely identifying the job.
    /// </param>
    /// <param name="renderOutputSettings">Render job ouput settings</param>
    /// <param name="deviceConfiguration">Markup and material overrides for the render job </param>
    /// <param name="lastStepCompleted">The step in the rendering process that was last completed for the job</param>
    public VizJobInfoDm(string userName, Guid jobId, IRenderOutputSettings renderOutputSettings, IRenderDeviceConfiguration deviceConfiguration, WorkFlowStep lastStepCompleted) : this()
    {
        UserName = userName;
        // The job name is copied at construction; later edits to the output settings do not update
        // it.
        this.JobName = renderOutputSettings.OutputSettings.JobName;
        this.JobId = jobId;
        this.RenderOutputSettings = renderOutputSettings;
        this.DeviceConfiguration = deviceConfiguration;
        
        // The default constructor has just created a fresh status, so this check passes and the
        // resolution is seeded from the reference size.
        if (this.ProcessorStatus.CurrentResolution == default)
        {
            // The reference sizes are cast to int, so any fractional part is dropped, e.g. 1920.7
            // becomes 1920.
            this.ProcessorStatus.CurrentResolution = new Common.Base.Types.Int2((int)this.RenderOutputSettings.SizeSettings.ReferenceWidthPixels, (int)this.RenderOutputSettings.SizeSettings.ReferenceHeightPixels);
        }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="VizJobInfoDm"/> class.
    /// </summary>
    /// <param name="userName">
    /// The user name.
    /// </param>
    /// <param name="jobId">
    /// A Guid uniquely identifying the job.
    /// </param>
    /// <param name="renderOutputSettings">Render job output settings</param>
    /// <param name="deviceConfiguration">Markup and material overrides for the render job</param>
    public VizJobInfoDm(string userName, Guid jobId, IRenderOutputSettings renderOutputSettings, IRenderDeviceConfiguration deviceConfiguration) : this(userName, jobId, renderOutputSettings, deviceConfiguration, WorkFlowStep.NotStarted) 
    {
    }

    /// <summary>
    /// Adds processor metics to job info
    /// </summary>
    /// <param name="metrics">metrics data</param>
    public void AddProcessorMetrics(ProcessorMetrics metrics)
    {
        this.processorMetrics.Add(metrics);
    }

    public override string ToString()
    {
        // Throws if RenderOutputSettings is null.
        return $"Key: {this.JobId}, RenderOutputSettings File Name: {this.RenderOutputSettings.Filename}";
    }

    public override bool Equals(object obj)
    {
        // Two VizJobInfoDm objects with the same JobId are equal here.
        if (obj == null || obj.GetType() != typeof(VizJobInfoDm))
        {
            return false;
        }
        var ji = (VizJobInfoDm)obj;
        return ji.JobId == this.JobId;
    }

    public override int GetHashCode()
    {
        // Hashes on JobId only, matching the JobId comparison used in Equals.
        return this.JobId.GetHashCode();
    }

    public override object Clone(bool replaceGuid)
    {
        var theClone = (VizJobInfoDm)base.Clone(replaceGuid);
        // The clone shares this processor status object, so status changes on one show on the
        // other.
        theClone.ProcessorStatus = this.ProcessorStatus;
        // The output settings are cloned separately so the copy can be edited independently; the
        // settings must implement ICloneable or the cast throws.
        theClone.RenderOutputSettings = (IRenderOutputSettings)((ICloneable)this.RenderOutputSettings).Clone();
        return theClone;
    }
}
