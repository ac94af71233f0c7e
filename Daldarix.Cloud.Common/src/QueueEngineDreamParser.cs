/*
 * Turns queue-service data into XDoc bodies and reads them back. Each WrapX writes fixed element
 * names that the matching UnwrapX looks up, so renaming an element on one side breaks the other.
 * Unwrap methods follow the TryParse shape: they set their out values to a default, return true
 * only when a value was read, and catch some parse errors but not all, so several still throw on
 * malformed text. Three XmlSerializer instances are built once and shared by both sides, so the
 * serialized root names match what the readers search for.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Daldarix.Cloud.Common.Enumerator;
using MindTouch.Xml;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.RenderOutputSettings;

namespace Daldarix.Cloud.Common
{
    /// <summary>
    /// Builds XDoc bodies of requests to the Dream web services used by Daldarix.QueueEngine (a.k.a. Queue Box)
    /// It also parses XDoc body responses from Queue Box's Dream web services
    /// </summary>
    public class QueueEngineDreamParser
    {
        public static string GetValue(XDoc dreamDoc, string key)
        {
            // Thin pass-through so callers only need this class.
            return DreamParser.GetValue(dreamDoc, key);
        }

        #region Wrapping Methods

        /// <summary>
        /// Produces status with jobStatus and additionalStatus children, the names UnwrapStatus
        /// reads back; status must not be null.
        /// </summary>
        public static XDoc WrapStatus(JobStatusContainer status)
        {
            XDoc doc = new XDoc("status");
            // Each Start opens a child and End closes it, so the next Start adds a sibling rather
            // than a nested element.
            doc.Start("jobStatus").Value(status.JobStatus).End();
            doc.Start("additionalStatus").Value(status.AdditionalStatus).End();
            return doc;
        }

        public static XDoc WrapProcessorStatus(ProcessorStatus status)
        {
            // A null status gives a null body instead of an empty element.
            if (status != null)
                return status.Serialize();

            return null;
        }

        /// <summary>
        /// UnwrapProcessorId and the string UnwrapStatus overload both read this body through the
        /// value key.
        /// </summary>
        public static XDoc WrapProcessorId(Guid id)
        {
            XDoc doc = new XDoc("processor-id");
            doc.Start("value").Value(id).End();
            return doc;
        }

        /// <summary>
        /// The same serializer instance is used to embed settings in WrapAddJob and to read them
        /// back in UnwrapRenderDefinition.
        /// </summary>
        private static readonly System.Xml.Serialization.XmlSerializer RenderOutputSettingsSerializer =
            new System.Xml.Serialization.XmlSerializer(typeof (Daldarix.RenderOutputSettings.Settings.RenderOutputSettings));

        private static readonly XmlSerializer DeviceConfigurationSerializer =
            new XmlSerializer(typeof (RenderDeviceConfiguration));

        private static readonly XmlSerializer JobProcessorStatusSerializer =
            new XmlSerializer(typeof (JobProcessorStatus));

        /// <summary>
        /// renderOutputSettings must not be null, since its ProjectName is read first. The readers
        /// of this body are UnwrapRenderDefinition, UnwrapDeviceConfiguration and
        /// UnwrapJobInfoJobId, which find these children by element name.
        /// </summary>
        public static XDoc WrapAddJob(string userName, IRenderOutputSettings renderOutputSettings, RenderDeviceConfiguration deviceConfiguration, XDoc manifest, Guid vizJobGuid)
        {
            XDoc doc = new XDoc("add-job");
               // Child order here is the layout the receiving service reads; the job id is nested
               // in its own job-info element.
               doc.Start("user-id").Value(userName).End()
                .Start("project-name").Value(renderOutputSettings.ProjectName).End()
                .Add (manifest)
                .Add (XDocFactory.From(renderOutputSettings, RenderOutputSettingsSerializer))
                .Add (XDocFactory.From(deviceConfiguration, DeviceConfigurationSerializer))
                .Add (WrapJobId(vizJobGuid));
            return doc;
        }

        /// <summary>
        /// Sent alone, this is read with UnwrapJobId; nested inside add-job, it is read with
        /// UnwrapJobInfoJobId.
        /// </summary>
        public static XDoc WrapJobId(Guid jobId)
        {
            XDoc doc = new XDoc("job-info");
            doc.Start("job-id").Value(jobId).End();
            return doc;
        }

        /// <summary>
        /// Follows the same rule as WrapProcessorStatus: a null input gives a null body.
        /// </summary>
        public static XDoc WrapJobInfo(JobInfo jobInfo)
        {
            if (jobInfo == null)
                return null;

            return jobInfo.Serialize();
        }

        public static XDoc WrapJobProcessorStatus(JobProcessorStatus jobProcessorStatus)
        {
            return XDocFactory.From(jobProcessorStatus, JobProcessorStatusSerializer);
        }

        public static XDoc WrapGetJobList(string userId)
        {
            XDoc doc = new XDoc("get-job-list");
            doc.Start("user-id").Value(userId).End();
            return doc;
        }

        /// <summary>
        /// UnwrapUserIdAndQueueStatus parses this text while ignoring case.
        /// </summary>
        public static XDoc WrapQueueStatus(QueueStatus status)
        {
            XDoc doc = new XDoc("status");
            doc.Start("queue-status").Value(status).End();
            return doc;
        }

        /// <summary>
        /// Writes one job element per id, in enumeration order; an empty sequence gives an empty
        /// job-list. UnwrapJobList reads the same shape.
        /// </summary>
        public static XDoc WrapJobList(IEnumerable<Guid> jobIds)
        {
            XDoc doc = new XDoc("job-list");

            foreach (Guid jobId in jobIds)
            {
                doc.Start("job").Value(jobId).End();
            }

            return doc;
        }

        /// <summary>
        /// Has the same shape as job-list under a different root, and the strings are not checked
        /// as Guids.
        /// </summary>
        public static XDoc WrapJobStringList(List<string> jobIds)
        {
            XDoc doc = new XDoc("job-string-list");

            foreach (string jobId in jobIds)
            {
                doc.Start("job").Value(jobId).End();
            }

            return doc;
        }

        /// <summary>
        /// Each pair becomes a job element with project and id children; the double End closes id
        /// and then job. For example, {"A": "1"} gives job/project A and job/id 1. Dictionary order
        /// decides the element order.
        /// </summary>
        public static XDoc WrapProjectJobList(Dictionary<string, string> projectJobIds)
        {
            var doc = new XDoc("project-job-list");
            foreach (var projectJob in projectJobIds)
            {
                doc.Start("job").Start("project")
                    .Value(projectJob.Key)
                    .End()
                    .Start("id")
                    .Value(projectJob.Value)
                .End().End();
            }
            return doc;
        }

        /// <summary>
        /// UnwrapUserProjectJob succeeds only when all three of these children come back non-empty.
        /// </summary>
        public static XDoc WrapUserProjectJob(string user, string project, string job)
        {
            var doc = new XDoc("user-project-job");
            doc.Start("user").Value(user).End()
                .Start("project").Value(project).End()
                .Start("job").Value(job).End();
            return doc;
        }

        public static XDoc WrapElapsedTime(TimeSpan elapsedTime, TimeSpan timeRemaining)
        {
            // Shares the processor-status root with ProcessorStatus.Serialize so the same readers
            // can pick out just these fields.
            XDoc doc = new XDoc("processor-status");
            // This writes the TimeSpan through XDoc.Value rather than ToString, so its text form
            // can differ from ProcessorStatus.Serialize.
            doc.Start("elapsed-time").Value(elapsedTime).End();
            doc.Start("time-remaining").Value(timeRemaining).End();
            return doc;
        }

        /// <summary>
        /// This is a third body sharing the processor-status root; UnwrapProgress reads it with
        /// int.TryParse.
        /// </summary>
        public static XDoc WrapProgress(int progress)
        {
            XDoc doc = new XDoc("processor-status");
            doc.Start("progress").Value(progress).End();
            return doc;
        }

        /// <summary>
        /// These element names are the keys UnwrapJobPosition reads; there, each value must pass
        /// Guid, int.Parse, a case-sensitive Enum.Parse and bool.Parse, or the whole read fails.
        /// </summary>
        public static XDoc WrapJobPosition(JobPosition jobPosition)
        {
            XDoc doc = new XDoc("job-position");
            doc.Start("total-jobs-waiting-for-this-step").Value(jobPosition.TotalJobsWaitingForThisStep).End()
                .Start("this-jobs-position").Value(jobPosition.ThisJobsPosition).End()
                .Start("job-id").Value(jobPosition.JobId).End()
                .Start("workflow-step").Value(jobPosition.WorkflowStep).End()
                .Start("is-paused").Value(jobPosition.IsPausedForEditing).End();
            return doc;
        }

        public static XDoc WrapGetMissingFiles(string userName, string projectName, Guid jobId)
        {
            XDoc doc = new XDoc("get-missing-files");
            doc.Start("user-id").Value(userName).End()
                .Start("project-name").Value(projectName).End()
                .Start("job-id").Value(jobId).End();
            return doc;
        }

        /// <summary>
        /// The round trip works only if the text Value writes for an Int2 is accepted by
        /// Int2.TryParse in UnwrapCurrentResolution.
        /// </summary>
        public static XDoc WrapGetCurrentResolution(Int2 resolution)
        {
            XDoc doc = new XDoc("processor-status");
            doc.Start("current-res").Value(resolution).End();
            return doc;
        }

        #endregion

        #region Unwrapping Methods

        public static bool UnwrapStatus(XDoc dreamDoc, out JobStatusContainer status)
        {
            // NotFound is what callers see when the body is null or the status text is unusable.
            status = new JobStatusContainer {JobStatus = JobStatus.NotFound};

            if (dreamDoc != null)
            {
                // AdditionalStatus is filled even when jobStatus then fails and false is returned.
                status.AdditionalStatus = GetValue(dreamDoc, "additionalStatus");
                string valueStatus = GetValue(dreamDoc, "jobStatus");

                // Enum.IsDefined is case-sensitive, so only exact names pass even though the parse
                // below ignores case; a numeric string also fails it.
                if (!string.IsNullOrEmpty(valueStatus) && Enum.IsDefined(typeof(JobStatus), valueStatus))
                {
                    status.JobStatus = (JobStatus)Enum.Parse(typeof(JobStatus), valueStatus, true);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Reads the value key, the shape WrapProcessorId writes. A missing or empty value gives
        /// false with a null string.
        /// </summary>
        public static bool UnwrapStatus(XDoc dreamDoc, out string status)
        {
            status = null;
            
            if (dreamDoc != null)
            {
                string valueStatus = GetValue(dreamDoc, "value");

                if (!string.IsNullOrEmpty(valueStatus))
                {
                    status = valueStatus;
                    return true;
                }
            }
            
            return false;
        }

        public static bool UnwrapProcessorStatus(XDoc dreamDoc, out ProcessorStatus status)
        {
            status = null;
            // Only InvalidOperationException is caught; a format or argument error from
            // DeSerialize still reaches the caller.
            try
            {
                if (dreamDoc != null)
                {
                    // The result of DeSerialize is passed through as it is, so a null from it
                    // still returns true.
                    status = ProcessorStatus.DeSerialize(dreamDoc);
                    return true;
                }
            }
            catch (InvalidOperationException ex)
            {
                return false;
            }

            return false;
        }

        public static bool UnwrapJobId(XDoc dreamDoc, out Guid jobId)
        {
            if (dreamDoc != null)
            {
                try
                {
                    // Only a null inner text is caught; a malformed Guid string throws
                    // FormatException to the caller.
                    jobId = new Guid(dreamDoc["job-id"].AsInnerText);
                    return true;
                }
                catch (ArgumentNullException ex)
                {
                    jobId = Guid.Empty;
                    return false;
                }
            }

            // A null body gives Guid.Empty and false without reaching the Guid constructor.
            jobId = Guid.Empty;
            return false;
        }

        public static bool UnwrapJobInfoJobId(XDoc dreamDoc, out Guid jobId)
        {
            if (dreamDoc != null)
            {
                try
                {
                    // Reads the full inner text of the nested job-info element, so any extra child
                    // text would join the Guid string.
                    jobId = new Guid(dreamDoc["job-info"].AsXmlNode.InnerText);
                    return true;
                }
                catch (ArgumentNullException ex)
                {
                    jobId = Guid.Empty;
                    return false;
                }
            }

            jobId = Guid.Empty;
            return false;
        }

        public static bool UnwrapRenderDefinition(XDoc dreamDoc, out IRenderOutputSettings renderOutputSettings)
        {
            renderOutputSettings = null;

            try
            {
                if (dreamDoc != null)
                {
                    // Element names match the root names XmlSerializer writes for these types,
                    // which the wrappers embed.
                    var node = dreamDoc["RenderOutputSettings"].AsXmlNode;

                    // A null node skips deserializing and falls through to false.
                    if (node != null)
                    {
                        // XmlSerializer reports bad content as InvalidOperationException, which
                        // the catch below turns into false. The concrete settings type is cast to
                        // the interface.
                        renderOutputSettings = (IRenderOutputSettings) RenderOutputSettingsSerializer
                                                                           .Deserialize(new XmlNodeReader(node));

                        return true;
                    }
                }
            }
            catch (InvalidOperationException ex)
            {
                //Unwapping the XDoc serialized as a RenderOutputSettings generated an exception.

                return false;
            }
            return false;
        }

        public static bool UnwrapDeviceConfiguration(XDoc dreamDoc, out RenderDeviceConfiguration deviceConfiguration)
        {
            deviceConfiguration = null;

            try
            {
                if (dreamDoc != null)
                {
                    var node = dreamDoc["RenderDeviceConfiguration"].AsXmlNode;

                    if (node != null)
                    {
                        // Same pattern as UnwrapRenderDefinition, using the device serializer and
                        // its root element name.
                        deviceConfiguration = (RenderDeviceConfiguration) DeviceConfigurationSerializer
                                                                              .Deserialize(new XmlNodeReader(node));
                        return true;
                    }
                }
            }
            catch (InvalidOperationException ex)
            {
                //Unwapping the XDoc serialized as a RenderDeviceConfiguration generated an exception.
                return false;
            }

            return false;
        }

        public static bool UnwrapCloudProcessorAction(XDoc dreamDoc, out CloudProcessorAction action)
        {
            action = CloudProcessorAction.Unspecified;

            if (dreamDoc != null)
            {
                try
                {
                    // An action element that is empty or absent gives an empty string, which
                    // returns false with Unspecified.
                    string valueAction = dreamDoc["action"].AsInnerText;
                    if (!string.IsNullOrEmpty(valueAction))
                    {
                        // Case-insensitive; numeric text parses even when no such member exists.
                        action = (CloudProcessorAction)Enum.Parse(typeof (CloudProcessorAction), valueAction, true);
                        return true;
                    }
                }
                catch (ArgumentException ex)
                {
                    //The value could not be parsed to a CloudProcessorAction.
                    return false;
                }
            }
            return false;
        }

        public static bool UnwrapJobInfo(XDoc dreamDoc, out JobInfo jobInfo)
        {
            jobInfo = null;

            if (dreamDoc != null)
            {
                // Exceptions from JobInfo.DeSerialize are not caught here; the return value
                // reports only whether an object came back.
                jobInfo = JobInfo.DeSerialize(dreamDoc);
                return jobInfo != null;
            }
            return false;
        }

        public static bool UnwrapJobProcessorStatus(XDoc dreamDoc, out JobProcessorStatus jobProcessorStatus)
        {
            jobProcessorStatus = null;

            try
            {
                if (dreamDoc != null)
                {
                    var node = dreamDoc["JobProcessorStatus"].AsXmlNode;

                    if (node != null)
                    {
                        // Same serializer pattern as the two unwraps above; only
                        // InvalidOperationException is turned into false.
                        jobProcessorStatus = (JobProcessorStatus) JobProcessorStatusSerializer
                                                                      .Deserialize(new XmlNodeReader(node));
                        return true;
                    }
                }
            }
            catch (InvalidOperationException ex)
            {
                //Unwapping the XDoc serialized as a JobProcessorStatus generated an exception.
                return false;
            }
            return false;
        }

        public static bool UnwrapProcessorId(XDoc dreamDoc, out Guid id)
        {
            id = Guid.Empty;
            
            if (dreamDoc != null)
            {
                // This is the key written by WrapProcessorId.
                string valueId = GetValue(dreamDoc, "value");
                
                if (!string.IsNullOrEmpty(valueId))
                {
                    // Malformed Guid text throws instead of returning false.
                    id = new Guid(valueId);
                    return true;
                }
            }
            
            return false;
        }

        public static bool UnwrapUserIdAndQueueStatus(XDoc dreamDoc, out string userId, out QueueStatus status)
        {
            userId = null;
            status = QueueStatus.Unspecified;

            if (dreamDoc != null)
            {
                userId = GetValue(dreamDoc, "user-id");
                var value = GetValue(dreamDoc, "queue-status");
                // A missing or unknown queue-status throws here; returning true means both values
                // were read.
                status = (QueueStatus)Enum.Parse(typeof(QueueStatus), value, true);
                return true;
            }

            return false;
        }

        public static bool UnwrapJobList(XDoc dreamDoc, out IList<Guid> jobIds)
        {
            // Callers always get a list back, even on false.
            jobIds = new List<Guid>();
            
            try
            {
                // Walks sibling job elements until the first empty one; any bad Guid discards the
                // whole result with false, though entries already added remain in the list.
                for (var node = dreamDoc["job"]; !node.IsEmpty; node = node.Next)
                {
                    jobIds.Add(new Guid(node.AsInnerText));
                }

                return true;
            }
            catch
            {
                return false;
            }
        }
        public static bool UnwrapProjectJobList(XDoc dreamDoc, out Dictionary<string, string> projectJobIds)
        {
            projectJobIds = new Dictionary<string, string>();

            try
            {
                for (var node = dreamDoc["job"]; !node.IsEmpty; node = node.Next)
                {
                    XDoc project = node["project"];
                    XDoc id = node["id"];

                    // A job entry missing either child is skipped without error, so it never
                    // appears in the result.
                    if (!project.IsEmpty && !id.IsEmpty)
                    {
                        // Duplicate project names throw inside Add and end with false.
                        projectJobIds.Add(project.AsInnerText, id.AsInnerText);
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static bool UnwrapUserProjectJob(XDoc dreamDoc, out string user, out string project, out string job)
        {
            try
            {
                // Only the first element of each name is read; a null dreamDoc throws here and
                // ends in false.
                var userNode = dreamDoc["user"];
                var projectNode = dreamDoc["project"];
                var jobNode = dreamDoc["job"];

                if (!userNode.IsEmpty && !projectNode.IsEmpty && !jobNode.IsEmpty)
                {
                    user = userNode.AsInnerText;
                    project = projectNode.AsInnerText;
                    job = jobNode.AsInnerText;

                    return true;
                }

            }
            catch { }
            // Out values default to empty strings, not null, on failure.
            user = "";
            project = "";
            job = "";

            return false;
        }

        public static bool UnwrapElapsedTime(XDoc dreamDoc, out TimeSpan elapsedTime, out TimeSpan timeRemaining)
        {
            if (dreamDoc != null)
            {
                var elapsedValue = GetValue(dreamDoc, "elapsed-time");
                var remainingValue = GetValue(dreamDoc, "time-remaining");
                // Both parses always run, so each out value is set even when the other text fails.
                var elapsedResult = TimeSpan.TryParse(elapsedValue, out elapsedTime);
                var remainingResult = TimeSpan.TryParse(remainingValue, out timeRemaining);

                // Both values must parse; on failure the out values hold whatever TryParse left.
                return (elapsedResult && remainingResult);
            }

            elapsedTime = TimeSpan.Zero;
            timeRemaining = TimeSpan.Zero;
            return false;
        }

        public static bool UnwrapProgress(XDoc dreamDoc, out int progress)
        {
            if (dreamDoc != null)
            {
                var value = GetValue(dreamDoc, "progress");
                // There is no range check, so "150" returns 150 and true; any text int.TryParse
                // rejects gives 0 and false.
                return int.TryParse(value, out progress);
            }

            progress = 0;
            return false;
        }

        public static bool UnwrapCurrentResolution(XDoc dreamDoc, out Int2 currentResolution)
        {
            if (dreamDoc != null)
            {
                var value = GetValue(dreamDoc, "current-res");
                // Int2.TryParse alone decides both the result and the out value.
                return Int2.TryParse(value, out currentResolution);
            }

            currentResolution = new Int2();
            return false;
        }

        public static bool UnwrapJobPosition(XDoc dreamDoc, out JobPosition jobPosition)
        {
            if (dreamDoc != null)
            {
                try
                {
                    // Any missing or malformed field fails the whole read and gives a null
                    // position.
                    jobPosition = new JobPosition
                    {
                        JobId = new Guid(GetValue(dreamDoc, "job-id")),
                        ThisJobsPosition = int.Parse(GetValue(dreamDoc, "this-jobs-position")),
                        TotalJobsWaitingForThisStep =
                            int.Parse(GetValue(dreamDoc, "total-jobs-waiting-for-this-step")),
                        WorkflowStep =
                            (WorkFlowStep) Enum.Parse(typeof (WorkFlowStep), GetValue(dreamDoc, "workflow-step")),
                        IsPausedForEditing = bool.Parse(GetValue(dreamDoc, "is-paused")),
                    };
                    return true;
                }
                catch (Exception ex)
                {
                    jobPosition = null;
                    return false;
                }

            }

            jobPosition = null;
            return false;
        }

        /// <summary>
        /// Unlike the other unwraps, dreamDoc must not be null, because it is indexed before any
        /// check.
        /// </summary>
        public static bool UnwrapGetMissingFiles(XDoc dreamDoc, out IEnumerable<string> missingFiles)
        {
            // A present error-reason element means failure; the caller gets null.
            if (dreamDoc["error-reason"].AsInnerText != null)
            {
                missingFiles = null;
                return false;
            }
            else
            {
                // Lazy query; it runs each time the caller enumerates it.
                missingFiles = from @file in dreamDoc["missing-file/@file-name"] select @file.AsText;
                return true;
            }
        }

        #endregion
    }
}
