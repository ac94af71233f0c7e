/*
 * Client-side calls to a remote job queue service over MindTouch Dream plugs. Each static method
 * takes the service URL and gets a plug, which is authenticated except in GetPublicMonitor. It
 * then adds a path under Queue, sets a timeout in all but GetMissingFileNames, and sends an XDoc
 * built by QueueEngineDreamParser or UploadEngine. Calls that pass a Result and Wait hand back the
 * response message for inspection; the rest use the synchronous form. Most query methods fall back
 * to null, zero, Unspecified, NotFound or Empty when the reply carries no usable document.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.XPath;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.General;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.RenderOutputSettings;
using MindTouch.Dream;
using MindTouch.Tasking;
using MindTouch.Xml;

namespace Daldarix.Cloud.Common {
    public class QueueServiceProxy: AuthenticatedServiceProxy {
        /// <summary>
        /// A single logger shared by every call, keyed through reflection to the declaring type,
        /// QueueServiceProxy.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Attempts to get the <see cref="JobInfo"/> object from the server and returns
        /// the last dream status that came from the server. The <see cref="JobInfo"/> return
        /// object will be allowed to be null, so this will not throw an exception if the
        /// service cannot be found.
        /// </summary>
        /// <param name="serviceUrl"></param>
        /// <param name="jobId"></param>
        /// <param name="resultStatus"></param>
        /// <returns></returns>
        public static JobInfo TryGetJobInfo(string serviceUrl, Guid jobId, out DreamStatus resultStatus) {
            JobInfo result = null;
            var response
                = GetAuthenticatedPlug(serviceUrl)
                    .At("Queue")
                    .WithTimeout(TimeSpan.FromSeconds(15.0)) /* we know connections can and do occasionally die, so we want to have a short timeout as possible to prevent locking the UI*/
                    .At("JobInfo")
                    .Post(
                        QueueEngineDreamParser.WrapJobId(jobId),
                        new Result<DreamMessage>())
                    .Wait();
            // The status is captured before the document checks, so callers get it even when the
            // result stays null. That happens when the reply has no document or has an empty one.
            resultStatus = response.Status;
            if (response.HasDocument) {
                XDoc jobInfoDoc = response.ToDocument();
                if (jobInfoDoc.IsEmpty == false) {
                    QueueEngineDreamParser.UnwrapJobInfo(jobInfoDoc, out result);
                }
            }
            return result;
        }


        [Obsolete("Only requires JobId, can pull it out of JobInfo or maybe not even need JobInfo anymore.")]
        public static Byte[] DownloadJobOutput(string serviceUrl, JobInfo jobInfo) {
            // jobInfo must be non-null, and only its JobId is forwarded to the Guid overload.
            return DownloadJobOutput(serviceUrl, jobInfo.JobId);
        }

        /// <summary>
        /// Posts the job id to Queue/JobOutput with a 30-minute timeout and returns the raw
        /// response body as bytes, without reading it as XML. A DreamException raised by the
        /// synchronous post turns into a null return.
        /// </summary>
        public static Byte[] DownloadJobOutput(string serviceUrl, Guid jobId) {
            var plug = GetAuthenticatedPlug(serviceUrl);
            try {
                var message = plug
                                    .WithTimeout(TimeSpan.FromMinutes(30.0))
                                    .At("Queue")
                                    .At("JobOutput")
                                    .Post(QueueEngineDreamParser.WrapJobId(jobId));

                return message.ToBytes();
            } catch (DreamException) {
                return null;
            }
        }

        public static void RemoveJob(string serviceUrl, Guid jobId) {
            // The post is started with a Result that is never waited on, so RemoveJob returns
            // without waiting for the server's reply.
            GetAuthenticatedPlug(serviceUrl)
                .At("Queue")
                .WithTimeout(TimeSpan.FromMinutes(1.0))
                .At("Remove")
                .Post(
                    QueueEngineDreamParser.WrapJobId(jobId),
                    new Result<DreamMessage>());
        }

        public static void SetQueueStatus(string serviceUrl, QueueStatus newStatus) {
            var plug = GetAuthenticatedPlug(serviceUrl);
            // The new status travels as an XDoc. The call is waited on, but its reply is neither
            // inspected nor returned.
            var document = QueueEngineDreamParser.WrapQueueStatus(newStatus);
            plug
                .At("Queue")
                .At("QueueStatus")
                .WithTimeout(TimeSpan.FromMinutes(1.0))
                .Post(document, new Result<DreamMessage>())
                .Wait();
        }

        public static QueueStatus GetQueueStatus(string serviceUrl) {
            var plug = GetAuthenticatedPlug(serviceUrl);
            QueueStatus status = QueueStatus.Unspecified;
            string userId = string.Empty;

            var response
                = plug
                    .At("Queue")
                    .At("QueueStatus")
                    .WithTimeout(TimeSpan.FromMinutes(1.0))
                    .Get(new Result<DreamMessage>())
                    .Wait();
            // Status stays Unspecified unless the reply is both successful and carries a document.
            // The unwrap also produces a user id, but only the status is returned.
            if (response.IsSuccessful && response.HasDocument) {
                QueueEngineDreamParser.UnwrapUserIdAndQueueStatus(response.ToDocument(), out userId, out status);
            }
            return status;
        }

        public static ElapsedTimeContainer GetJobElapsedTime(string serviceUrl, Guid jobId) {
            var response
                = GetAuthenticatedPlug(serviceUrl)
                    .At("Queue")
                    .At("ElapsedTime")
                    .WithTimeout(TimeSpan.FromMinutes(1.0))
                    .Post(
                        QueueEngineDreamParser.WrapJobId(jobId),
                        new Result<DreamMessage>())
                    .Wait();
            // Both TimeSpans come from the reply. For example, a reply holding 5 minutes elapsed
            // and 10 remaining yields a container with exactly those values. No document, or an
            // empty one, gives Empty, with both values at zero.
            if (response.HasDocument) {
                XDoc elapsedTimeDoc = response.ToDocument();
                if (elapsedTimeDoc.IsEmpty == false) {
                    TimeSpan elapsedTime;
                    TimeSpan remainingTime;
                    QueueEngineDreamParser.UnwrapElapsedTime(elapsedTimeDoc, out elapsedTime, out remainingTime);
                    return new ElapsedTimeContainer { ElapsedTime = elapsedTime, TimeRemaining = remainingTime };
                }
            }
            return ElapsedTimeContainer.Empty;
        }

        public static JobPosition GetJobPosition(string serviceUrl, Guid jobId) {
            var response
                = GetAuthenticatedPlug(serviceUrl)
                    .At("Queue")
                    .At("JobPosition")
                    .WithTimeout(TimeSpan.FromMinutes(1.0))
                    .Post(
                        QueueEngineDreamParser.WrapJobId(jobId),
                        new Result<DreamMessage>())
                    .Wait();
            // A position is unwrapped only from a non-empty document; otherwise the method returns
            // null, so callers must check for it.
            if (response.HasDocument) {
                XDoc positionDoc = response.ToDocument();
                if (positionDoc.IsEmpty == false) {
                    JobPosition result;
                    QueueEngineDreamParser.UnwrapJobPosition(positionDoc, out result);
                    return result;
                }
            }
            return null;
        }

        public static int GetJobProgress(string serviceUrl, Guid jobId) {
            // result stays 0 unless a non-empty document is unwrapped, so a return of 0 can mean
            // either no progress or no usable answer.
            int result = 0;
            var response
                = GetAuthenticatedPlug(serviceUrl)
                    .At("Queue")
                    .At("Progress")
                    .WithTimeout(TimeSpan.FromMinutes(1.0))
                    .Post(
                        QueueEngineDreamParser.WrapJobId(jobId),
                        new Result<DreamMessage>())
                    .Wait();
            if (response.HasDocument) {
                XDoc reportDoc = response.ToDocument();
                if (reportDoc.IsEmpty == false) {
                    QueueEngineDreamParser.UnwrapProgress(reportDoc, out result);
                    return result;
                }
            }
            return result;
        }

        public static JobStatusContainer GetJobStatus(string serviceUrl, Guid jobId) {
            var response
                = GetAuthenticatedPlug(serviceUrl)
                    .At("Queue")
                    .At("JobStatus")
                    .WithTimeout(TimeSpan.FromMinutes(1.0))
                    .Post(
                        QueueEngineDreamParser.WrapJobId(jobId),
                        new Result<DreamMessage>())
                    .Wait();
            // Unlike the neighboring queries, this one passes any document, even an empty one, to
            // UnwrapStatus. Only a reply with no document at all maps to JobStatus.NotFound.
            if (response.HasDocument) {
                JobStatusContainer result;
                QueueEngineDreamParser.UnwrapStatus(response.ToDocument(), out result);
                return result;
            }
            return new JobStatusContainer { JobStatus = JobStatus.NotFound };
        }

        public static Int2 GetCurrentResolution(string serviceUrl, Guid jobId) {
            var response
                = GetAuthenticatedPlug(serviceUrl)
                    .At("Queue")
                    .At("CurrentResolution")
                    .WithTimeout(TimeSpan.FromMinutes(1.0))
                    .Post(
                        QueueEngineDreamParser.WrapJobId(jobId),
                        new Result<DreamMessage>())
                    .Wait();
            if (response.HasDocument) {
                XDoc resolutionDoc = response.ToDocument();
                if (resolutionDoc.IsEmpty == false) {
                    Int2 result;
                    QueueEngineDreamParser.UnwrapCurrentResolution(resolutionDoc, out result);
                    return result;
                }
            }
            // Int2.Zero is the fallback when the reply has no document or an empty one.
            return Int2.Zero;
        }

        public static Byte[] GetJobThumbnail(string serviceUrl, Guid jobId) {
            var response
                = GetAuthenticatedPlug(serviceUrl)
                    .At("Queue")
                    .At("Thumbnail")
                    .WithTimeout(TimeSpan.FromMinutes(1.0))
                    .Post(
                        QueueEngineDreamParser.WrapJobId(jobId),
                        new Result<DreamMessage>())
                    .Wait();
            if (response.HasDocument) {
                XDoc thumbnailDoc = response.ToDocument();
                if (thumbnailDoc.IsEmpty == false) {
                    // image-data holds Base64 text. A missing or empty value gives null, but
                    // malformed text makes FromBase64String throw FormatException, which this
                    // method does not catch.
                    string thumbnailData = QueueEngineDreamParser.GetValue(thumbnailDoc, "image-data");
                    if (string.IsNullOrEmpty(thumbnailData)==false) {

                        // This returns a byte array.  Need to convert it to an image
                        return Convert.FromBase64String(thumbnailData);
                    }
                }
            }
            return null;
        }

        public static JobInfo CreateJob(string serviceUrl, string userName, IRenderOutputSettings renderOutputSettings,
                                        RenderDeviceConfiguration deviceConfiguration, Guid vizGuid) {
            Logger.Debug("Sending command CreateJob");
            // The manifest is built from the output settings' Filename. It is then wrapped,
            // together with the user name, settings, device configuration and vizGuid, into a
            // single add-job document.
            var manifest = UploadEngine.GenerateManifest(renderOutputSettings.Filename);
            var createJobDoc
                = QueueEngineDreamParser.WrapAddJob(userName, renderOutputSettings, deviceConfiguration, manifest, vizGuid);

            // This synchronous post has no Result. The reply document is unwrapped into the
            // JobInfo that is returned, and the unwrap's bool result is ignored.
            var response = GetAuthenticatedPlug(serviceUrl)
                .At("Queue")
                .At("Add")
                .WithTimeout(TimeSpan.FromMinutes(1.0))
                .Post(createJobDoc);

            JobInfo createdJob;
            QueueEngineDreamParser.UnwrapJobInfo(response.ToDocument(), out createdJob);

            return createdJob;
        }

        public static IEnumerable<String> GetMissingFileNames(string serviceUrl, string userName, string projectName,
                                                              Guid jobId) {
            var getMissingFilesRequest
                = QueueEngineDreamParser.WrapGetMissingFiles(userName, projectName, jobId);
            var plug = GetAuthenticatedPlug(serviceUrl);
            bool done = false;
            IEnumerable<String> missingFiles = null;
            // The same request document goes through the same plug again and again until
            // UnwrapGetMissingFiles returns true. There is no explicit timeout, no delay between
            // attempts and no limit on their count. missingFiles holds whatever that last call
            // unwrapped.
            while (done == false) {
                // For some reason this call doesn't really behave when called a second time if it's an empty doc
                // in fact we can't actually tell the difference betwen a missing unwrap and an empty manifest
                done
                    = QueueEngineDreamParser.UnwrapGetMissingFiles(
                        plug
                            .At("Queue")
                            .At("MissingFiles")
                            .Post(getMissingFilesRequest)
                            .ToDocument(),
                        out missingFiles);
            }

            return missingFiles;
        }

        public static void UploadFileReference(string serviceUrl, string userName, string projectName, Guid jobId,
                                               string relativePathFromRoot, string missingFile) {
            // Make a copy of the file in a temp folder so that the transfer can delete the temp
            // folder without deleting the user's actual file.
            string tempPath = Path.Combine(FileHelpers.CreateTempFolder(), Path.GetFileName(missingFile));
            // From here on the upload works from the temp copy: its path, not missingFile, is what
            // GetReferenceUploadDoc receives.
            LongFile.Copy(missingFile, tempPath);

            var uploadDoc
                = UploadEngine.GetReferenceUploadDoc(
                    userName, projectName, jobId, relativePathFromRoot, tempPath);

            // The upload is a synchronous post with a 60-minute timeout, long enough for large
            // files.
            GetAuthenticatedPlug(serviceUrl)
                .At("Queue")
                .At("UploadReference")
                .WithTimeout(TimeSpan.FromMinutes(60.0))
                .Post(uploadDoc);
        }

        public static void UploadFile(string serviceUrl, string userName, string projectName, Guid jobId,
                                               string relativePathFromRoot, Byte[] fileBytes) {
            // The bytes are wrapped with the user, project, job id and relative path, then posted
            // synchronously to Queue/Upload under a 60-minute timeout.
            var uploadDoc
                = UploadEngine.GetJobUploadDoc(
                    userName, projectName, jobId, relativePathFromRoot, fileBytes);

            var plug = GetAuthenticatedPlug(serviceUrl);
            DreamMessage response
                = plug
                    .At("Queue")
                    .At("Upload")
                    .WithTimeout(TimeSpan.FromMinutes(60.0))
                    .Post(uploadDoc);
        }

        public static void QueueJob(string serviceUrl, JobInfo jobInfo) {
            Logger.Debug("Sending command QueueJob");

            // The whole JobInfo is wrapped and posted synchronously. Queue appears twice in the
            // path, once as the root and once as the endpoint.
            XDoc queueDoc = QueueEngineDreamParser.WrapJobInfo(jobInfo);
            GetAuthenticatedPlug(serviceUrl)
                .At("Queue")
                .At("Queue")
                .WithTimeout(TimeSpan.FromMinutes(1.0))
                .Post(queueDoc);
        }

        public static void PauseJob(string serviceUrl, Guid jobId) {
            // Only the job id is sent, with a short 10-second timeout. UnPauseJob below sends a
            // full updated JobInfo instead and returns the reply.
            GetAuthenticatedPlug(serviceUrl)
                .At("Queue")
                .At("Pause")
                .WithTimeout(TimeSpan.FromSeconds(10.0))
                .Post(QueueEngineDreamParser.WrapJobId(jobId));
        }

        public static DreamMessage UnPauseJob(string serviceUrl, JobInfo updatedJobInfo) {
            return
                GetAuthenticatedPlug(serviceUrl)
                    .At("Queue")
                    .At("Unpause")
                    .WithTimeout(TimeSpan.FromSeconds(10.0))
                    .Post(
                        QueueEngineDreamParser.WrapJobInfo(updatedJobInfo),
                        new Result<DreamMessage>())
                    .Wait();
        }

        public static bool GetPublicMonitor(string serviceUrl) {
            // This call uses AuthorizedServiceProxy's authorized plug rather than the
            // authenticated one. It returns true only for a successful reply that carries a
            // document, whose content is never read.
            var plug = AuthorizedServiceProxy.GetAuthorizedPlug(serviceUrl);
            var response
                = plug
                    .At("Queue")
                    .At("PublicMonitor")
                    .WithTimeout(TimeSpan.FromMinutes(1.0))
                    .Get(new Result<DreamMessage>())
                    .Wait();
            return response.IsSuccessful && response.HasDocument;
        }

        public static IEnumerable<Guid> GetJobList(string serviceUrl, JobInfo jobInfo) {

            // Only jobInfo.UserName is sent. The reply is unwrapped into a list of Guids, or null
            // is returned when the reply has no document.
            var response
                = GetAuthenticatedPlug(serviceUrl)
                    .At("Queue")
                    .At("JobList")
                    .WithTimeout(TimeSpan.FromSeconds(10.0))
                    .Post(QueueEngineDreamParser.WrapGetJobList(jobInfo.UserName), new Result<DreamMessage>())
                    .Wait();

            if (response.HasDocument) {
                IList<Guid> guids;
                QueueEngineDreamParser.UnwrapJobList(response.ToDocument(), out guids);
                return guids;
            } else {
                return null;
            }
        }

        public static DreamMessage UpdateJobInfo(string serviceUrl, JobInfo jobInfo) {
            // Posts the full JobInfo, logs the reply status and returns the message, leaving it to
            // the caller to check for success.
            DreamMessage response = GetAuthenticatedPlug(serviceUrl)
                                        .At("Queue")
                                        .At("Update")
                                        .WithTimeout(TimeSpan.FromSeconds(10.0))
                                        .Post(QueueEngineDreamParser.WrapJobInfo(jobInfo), new Result<DreamMessage>())
                                        .Wait();

            Logger.InfoFormat("UpdateJobInfo returned message: {0}", response.Status.ToString());
            return response;
        }

        public static DreamMessage EditJob(string serviceUrl, JobInfo jobInfo) {
            // Same shape as UpdateJobInfo, but the JobInfo goes to Queue/Edit.
            DreamMessage response = GetAuthenticatedPlug(serviceUrl)
                                        .At("Queue")
                                        .At("Edit")
                                        .WithTimeout(TimeSpan.FromSeconds(10.0))
                                        .Post(QueueEngineDreamParser.WrapJobInfo(jobInfo), new Result<DreamMessage>())
                                        .Wait();

            Logger.InfoFormat("EditJob returned message: {0}", response.Status.ToString());
            return response;
        }

        public static DreamMessage SetJobList(string serviceUrl, IEnumerable<Guid> jobList) {
            // PUTs the wrapped Guid list to Queue/JobList, the same path that GetJobList posts to
            // when reading.
            DreamMessage response = GetAuthenticatedPlug(serviceUrl)
                                        .At("Queue")
                                        .At("JobList")
                                        .WithTimeout(TimeSpan.FromSeconds(10.0))
                                        .Put(QueueEngineDreamParser.WrapJobList(jobList), new Result<DreamMessage>())
                                        .Wait();

            Logger.InfoFormat("SetJobList returned message: {0}", response.Status.ToString());
            return response;
        }

        public static DreamMessage ClearUserProjectJob(string serviceUrl, string user, string project, string job) {
            // The user, project and job strings are wrapped together into one document and PUT to
            // Queue/ClearUserProjectJob.
            DreamMessage response = GetAuthenticatedPlug(serviceUrl)
                                        .At("Queue")
                                        .At("ClearUserProjectJob")
                                        .WithTimeout(TimeSpan.FromSeconds(10.0))
                                        .Put(QueueEngineDreamParser.WrapUserProjectJob(user, project, job), new Result<DreamMessage>())
                                        .Wait();

            Logger.InfoFormat("ClearUserProjectJob returned message: {0}", response.Status.ToString());
            return response;            
        }

        public static DreamMessage ClearJobsInclusive(string serviceUrl, IEnumerable<Guid> jobList) {
            // Sends the same WrapJobList document as SetJobList. ClearJobsExclusive below differs
            // only in its path, so what inclusive and exclusive mean is decided by the server.
            DreamMessage response = GetAuthenticatedPlug(serviceUrl)
                                        .At("Queue")
                                        .At("ClearJobsInclusive")
                                        .WithTimeout(TimeSpan.FromSeconds(10.0))
                                        .Put(QueueEngineDreamParser.WrapJobList(jobList), new Result<DreamMessage>())
                                        .Wait();

            Logger.InfoFormat("ClearJobsInclusive returned message: {0}", response.Status.ToString());
            return response;
        }

        public static DreamMessage ClearJobsExclusive(string serviceUrl, IEnumerable<Guid> jobList) {
            DreamMessage response = GetAuthenticatedPlug(serviceUrl)
                                        .At("Queue")
                                        .At("ClearJobsExclusive")
                                        .WithTimeout(TimeSpan.FromSeconds(10.0))
                                        .Put(QueueEngineDreamParser.WrapJobList(jobList), new Result<DreamMessage>())
                                        .Wait();

            Logger.InfoFormat("ClearJobsExclusive returned message: {0}", response.Status.ToString());
            return response;
        }

        public static DreamMessage SetJobPurgeList(string serviceUrl, Dictionary<string, string> projectJobList) {
            // The string dictionary is wrapped by WrapProjectJobList and PUT.
            // SetJobPurgeExclusionList below sends the same shape to Queue/JobPurgeExclusionList.
            DreamMessage response = GetAuthenticatedPlug(serviceUrl)
                                        .At("Queue")
                                        .At("JobPurgeList")
                                        .WithTimeout(TimeSpan.FromSeconds(10.0))
                                        .Put(QueueEngineDreamParser.WrapProjectJobList(projectJobList), new Result<DreamMessage>())
                                        .Wait();

            Logger.InfoFormat("SetJobPurgeList returned message: {0}", response.Status.ToString());
            return response;
        }

        public static DreamMessage SetJobPurgeExclusionList(string serviceUrl, Dictionary<string, string> projectJobList) {
            DreamMessage response = GetAuthenticatedPlug(serviceUrl)
                                        .At("Queue")
                                        .At("JobPurgeExclusionList")
                                        .WithTimeout(TimeSpan.FromSeconds(10.0))
                                        .Put(QueueEngineDreamParser.WrapProjectJobList(projectJobList), new Result<DreamMessage>())
                                        .Wait();

            Logger.InfoFormat("SetJobPurgeExclusionList returned message: {0}", response.Status.ToString());
            return response;
        }

        public static DreamMessage SaveUnfinishedRender(string serviceUrl, JobInfo jobInfo) {
            // Posts the full JobInfo to Queue/SaveUnfinishedOutput and returns the waited reply
            // without logging it.
            return
                GetAuthenticatedPlug(serviceUrl)
                    .At("Queue")
                    .At("SaveUnfinishedOutput")
                    .WithTimeout(TimeSpan.FromMinutes(1.0))
                    .Post(
                        QueueEngineDreamParser.WrapJobInfo(jobInfo),
                        new Result<DreamMessage>())
                    .Wait();
        }

        public static Byte[] GetUnfinishedJobOutput(string serviceUrl, Guid jobId) {
            var plug = GetAuthenticatedPlug(serviceUrl);
            try {
                DreamMessage response
                    = plug
                        .WithTimeout(TimeSpan.FromMinutes(30.0))
                        .At("Queue")
                        .At("UnfinishedJobOutput")
                        .Post(QueueEngineDreamParser.WrapJobId(jobId));

                // Expects an image-data element of Base64 text, as GetJobThumbnail does. A
                // DreamException, or a reply without that data, gives null. Malformed Base64 still
                // throws FormatException, which the DreamException catch does not handle.
                if (response.HasDocument) {
                    XDoc thumbnailDoc = response.ToDocument();
                    if (thumbnailDoc.IsEmpty == false) {
                        string thumbnailData = QueueEngineDreamParser.GetValue(thumbnailDoc, "image-data");
                        if (string.IsNullOrEmpty(thumbnailData)==false) {

                            // This returns a byte array.  Need to convert it to an image
                            return Convert.FromBase64String(thumbnailData);
                        }
                    }
                }
            } catch (DreamException) {
            }
            return null;
        }


    }
}
