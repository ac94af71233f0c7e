using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using Daldarix.Cloud.Common.Enumerator;
using Daldarix.Cloud.Common.Interfaces;
using MindTouch.Xml;

using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.RenderOutputSettings;
using Daldarix.RenderOutputSettings.Settings;

namespace Daldarix.Cloud.Common
{
    /// <summary>
    /// <para>Contains the information needed to process a job in the queue, including name of the user
    /// that submitted the job, and the name of the project</para>
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class JobInfo
    {
        private const string VERSION = "1.0";
        /// <summary>
        /// Filled only through AddProcessorMetrics and written out only by a full, non-minimal
        /// Serialize.
        /// </summary>
        private readonly List<ProcessorMetrics> processorMetrics = new List<ProcessorMetrics>();
        private IWorkflowManager workflowManager;

        /// <summary>The number of times the job has been attempted.</summary>
        public ushort CurrentJobAttemptNumber { get; set; }

        public JobStatus JobStatus { get; set; }

        public ProcessorStatus ProcessorStatus { get; set; }

        /// <summary>Whether the job is paused for editing.</summary>
        public bool IsPausedForEditing { get; set; }

        public Guid JobId { get; set; }

        public string UserName { get; set; }

        /// <summary>The name of the project.</summary>
        public string ProjectName { get; set; }

        public IRenderOutputSettings RenderOutputSettings { get; set; }

        public IRenderDeviceConfiguration DeviceConfiguration { get; set; }

        /// <summary>The original submission date to the queue</summary>
        public DateTime OriginalSubmissionDate { get; set; }

        /// <summary>The output folder, relative to this jobs "outbox"</summary>
        public string OutputFolder { get; set; }

        /// <summary>The url of the cloud processor controller</summary>
        public string ServerUrl { get; set; }

        public string RenderSaveFileName { get; set; }

#region IWorkflowManager Delegates

        /// <summary>The last WorkFlowStep that was completed successfully.</summary>
        public WorkFlowStep LastStepCompleted
        {
            // These delegates need workflowManager, which every constructor sets.
            get { return workflowManager.LastStepCompleted; }
            set { workflowManager.LastStepCompleted = value; }
        }

        /// <summary>Gets the current WorkFlowStep that represents what the job is being worked on right now.</summary>
        /// <remarks>If the WorkFlowStep is WorkFlowStep.None then the job is considered done.</remarks>
        [XmlIgnore]
        public WorkFlowStep CurrentStep
        {
            get { return workflowManager.CurrentStep; }
        }

        /// <summary>Gets the next step in the WorkFlowStep sequence that the job is next required to have completed.</summary>
        /// <remarks>If there is not a next step then the WorkFlowStep.None value is returned.</remarks>
        [XmlIgnore]
        public WorkFlowStep NextStep
        {
            get { return workflowManager.NextStep; }
        }

#endregion

        public JobInfo()
        {
            // Attempt numbering starts at 1, not 0.
            CurrentJobAttemptNumber = 1;
            ProcessorStatus = new ProcessorStatus();

            //Create workflow manager
            if (workflowManager == null)
            {
                // The factory receives this object before its subclass-style fields are set; the
                // longer constructors replace this manager once their fields are assigned.
                workflowManager = WorkflowManagerFactory.CreateWorkflowManager(this);
            }
        }

        public JobInfo(string userName, string projectName, Guid jobId, IRenderOutputSettings renderOutputSettings,
            IRenderDeviceConfiguration deviceConfiguration, WorkFlowStep lastStepCompleted)
            : this()
        {
            UserName = userName;
            ProjectName = projectName;
            JobId = jobId;

            RenderOutputSettings = renderOutputSettings;
            DeviceConfiguration = deviceConfiguration;

            //Create workflow manager
            workflowManager = WorkflowManagerFactory.CreateWorkflowManager(this, lastStepCompleted);
        }

        public JobInfo(string userName, string projectName, Guid jobId, IRenderOutputSettings renderOutputSettings,
            IRenderDeviceConfiguration deviceConfiguration)
            : this(userName, projectName, jobId, renderOutputSettings, deviceConfiguration, WorkFlowStep.Instantiate)
        {
        }

        /// <summary>Signals that the current WorkFlowStep has been fulfilled and will move the job to its next step.</summary>
        public void CurrentStepCompleted()
        {
            workflowManager.CurrentStepCompleted();
        }

        public XDoc Serialize()
        {
            return Serialize(false);
        }

        public XDoc Serialize(bool minimal)
        {
            XDoc doc = new XDoc("job-info");
            // Version attribute lets readers tell document layouts apart.
            doc.Root.Attr("version", VERSION);
            doc.Start("job-id").Value(JobId).End();
            doc.Start("user-name").Value(UserName).End();
            doc.Start("project-name").Value(ProjectName).End();
            doc.Start("output-folder").Value(OutputFolder).End();
            doc.Start("server-url").Value(ServerUrl).End();
            doc.Start("original-submission-date").Value(OriginalSubmissionDate).End();
            doc.Start("job-attempts").Value(CurrentJobAttemptNumber).End();
            doc.Start("last-step-completed").Value(LastStepCompleted).End();
            doc.Start("job-status").Value(JobStatus).End();
            doc.Start("is-paused").Value(IsPausedForEditing).End();

            // ProcessorStatus is set in the constructor but can later be set to null, so it is
            // checked before writing.
            if (ProcessorStatus != null)
                doc.Add(ProcessorStatus.Serialize());

            doc.Add(XDocFactory.From(RenderOutputSettings, RenderOutputSettingsSerializer));
            doc.Add(XDocFactory.From(DeviceConfiguration, DeviceConfigurationSerializer));

            // Minimal output leaves out the processor-metrics list, which keeps the body small
            // when metrics are not needed.
            if (!minimal)
            {
                doc.Start("processor-metrics");
                foreach (ProcessorMetrics metric in processorMetrics)
                {
                    doc.Add(metric.Serialize());
                }
                doc.End();
            }

            return doc;
        }

        /// <returns>A JobInfo given an XDoc written by <see cref="Serialize(bool)"/>, or null when a
        /// field is missing or malformed</returns>
        public static JobInfo DeSerialize(XDoc doc)
        {
            try
            {
                var renderOutputSettingsNode = doc["RenderOutputSettings"].AsXmlNode;
                var deviceConfigurationNode = doc["RenderDeviceConfiguration"].AsXmlNode;
                var jobInfo = new JobInfo(
                    DreamParser.GetValue(doc, "user-name"),
                    DreamParser.GetValue(doc, "project-name"),
                    new Guid(DreamParser.GetValue(doc, "job-id")),
                    renderOutputSettingsNode == null ? null : (IRenderOutputSettings)RenderOutputSettingsSerializer.Deserialize(new XmlNodeReader(renderOutputSettingsNode)),
                    deviceConfigurationNode == null ? null : (IRenderDeviceConfiguration)DeviceConfigurationSerializer.Deserialize(new XmlNodeReader(deviceConfigurationNode)),
                    (WorkFlowStep)Enum.Parse(typeof(WorkFlowStep), DreamParser.GetValue(doc, "last-step-completed")));

                jobInfo.OutputFolder = DreamParser.GetValue(doc, "output-folder");
                jobInfo.ServerUrl = DreamParser.GetValue(doc, "server-url");
                jobInfo.OriginalSubmissionDate = doc["original-submission-date"].AsDate ?? DateTime.MinValue;
                jobInfo.CurrentJobAttemptNumber = ushort.Parse(DreamParser.GetValue(doc, "job-attempts"));
                jobInfo.JobStatus = (JobStatus)Enum.Parse(typeof(JobStatus), DreamParser.GetValue(doc, "job-status"));
                jobInfo.IsPausedForEditing = doc["is-paused"].AsBool ?? false;
                jobInfo.ProcessorStatus = doc["processor-status"].IsEmpty ? null : ProcessorStatus.DeSerialize(doc["processor-status"]);

                foreach (XDoc metricsDoc in doc["processor-metrics/processor"])
                {
                    var metrics = ProcessorMetrics.DeSerialize(metricsDoc);
                    if (metrics != null)
                    {
                        jobInfo.AddProcessorMetrics(metrics);
                    }
                }

                return jobInfo;
            }
            catch (ArgumentException)
            {
                return null;
            }
            catch (FormatException)
            {
                return null;
            }
            catch (OverflowException)
            {
                return null;
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }

        public void AddProcessorMetrics(ProcessorMetrics metrics)
        {
            processorMetrics.Add(metrics);
        }

        public override string ToString()
        {
            // This is used in auto generated log messages in other parts of the code
            return string.Format("Key: {0}, RenderOutputSettings File Name: {1}", JobId, RenderOutputSettings.Filename);
        }

        public override bool Equals(object obj)
        {
            // Exact type match, so a subclass instance never equals a JobInfo.
            if (obj == null || obj.GetType() != typeof(JobInfo))
                return false;
            
            // Identity is the JobId alone; GetHashCode uses the same field to stay consistent with
            // this.
            return ((JobInfo)obj).JobId == JobId;
        }

        public override int GetHashCode()
        {
            return JobId.GetHashCode();
        }

        private static readonly XmlSerializer RenderOutputSettingsSerializer =
            new XmlSerializer(typeof (Daldarix.RenderOutputSettings.Settings.RenderOutputSettings));

        private static readonly XmlSerializer DeviceConfigurationSerializer =
            new XmlSerializer(typeof (RenderDeviceConfiguration));
    }
}
