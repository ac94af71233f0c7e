/*
 * Exposes a render-job queue as Dream HTTP features. Each feature reads an XML request document
 * and checks the caller with IsAllowed. It then forwards the work to one of four shared
 * components: the ProcessorScheduler singleton, a static queue engine, a static storage engine and
 * a static render cache cleaner. Start reads the service config, gives product settings to the
 * scheduler, starts it paused for a local queue or running otherwise, and then starts the cache
 * cleaner; Stop shuts these down in the reverse order. Add locks a new job id in the cleaner, the
 * upload features release that lock when storage throws, and Queue enqueues the finished job,
 * after which the query features look it up by job id. The queue running state is a static field
 * changed only by Start and the QueueStatus POST.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Daldarix.Cloud.Common;
using Daldarix.Cloud.Common.Server;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Interfaces;
using Daldarix.QueueServer.Common.Interfaces;
using MindTouch.Dream;
using MindTouch.Tasking;
using MindTouch.Xml;
using System.Threading;

namespace Daldarix.QueueServer.Common
{
    /// <summary>
    /// Dream service whose features all share static engine, cleaner and status fields, so every
    /// instance of the service sees the same queue.
    /// </summary>
    [DreamService("Queue Service", "Copyright (c) 2012 Daldarix", SID = new[] {"sid://services.daldarix.com/2011/QueueService"})]
    public class QueueService : AuthenticatedDreamService
    {
        // Calls the base start first and returns the base class's iterator as this override's own
        // result, since this method has no yield of its own. Any exception is logged and rethrown,
        // so a bad config still fails the start.
        protected override IEnumerator<IYield> Start(XDoc config, Result result)
        {
            try
            {
                Logger.Info("QueueService.Start");
                var baseIterator = base.Start(config, result);
                string mode = Config["mode"].AsInnerText;
                // bool.TryParse writes into the static field even on failure, setting it to false.
                // A missing or non-boolean isLocalQueue value therefore replaces the initial true
                // with false, and only text that parses as true gives a local queue.
                bool.TryParse(Config["isLocalQueue"].AsInnerText, out IsLocalQueue);


                // Product settings are assigned to the static ProcessorScheduler property before
                // the scheduler is started below.
                ProcessorScheduler.ProductSettings = QueueProductSettingsParser.UnwrapQueueProductSettings(Config["productSettings"]);

                // SetQueueStatus reads the same endpoint setting when it restarts the scheduler.
                var endpoint = Properties.Settings.Default.QueueEndpoint;
                // Example: isLocalQueue "true" starts the scheduler with its pause flag set and
                // records Paused. "false" or an absent value starts it unpaused and records
                // Running.
                if (!IsLocalQueue)
                {
                    Logger.InfoFormat("Starting scheduler in unpaused mode with endpoint {0}", endpoint);
                    scheduler.Start(queueEngine, endpoint, false);
                    queueStatus = QueueStatus.Running;
                }
                else
                {
                    Logger.Info("Local Queue. Setting pause mode");
                    scheduler.Start(queueEngine, endpoint, true);
                    queueStatus = QueueStatus.Paused;
                }

                // The cache cleaner is started only after the scheduler is running.
                renderCacheCleaner.Start();
                return baseIterator;
            }
            catch(Exception ex)
            {
                Logger.Error("Error starting service:", ex);
                throw;
            }
        }

        // Stops the cleaner before the scheduler, the reverse of the start order, then runs the
        // base stop.
        protected override IEnumerator<IYield> Stop(Result result)
        {
            renderCacheCleaner.Stop();
            scheduler.Stop();
            return base.Stop(result);
        }

        #region Dispatch methods

        // Creates a storage entry for a new job from user, project, manifest, render definition,
        // device configuration and job id, all read from the request document. The unwrap results
        // are not checked, so each out value is passed on as the parser left it.
        [DreamFeature("POST:Add", "Add a new job to the queue")]
        internal IEnumerator<IYield> AddJob(DreamContext context, DreamMessage request, Result<DreamMessage> response)
        {
            if (request.HasDocument && IsAllowed(request.Headers.Host))
            {
                var doc = request.ToDocument();
                string userName;
                DreamParser.UnwrapUserId(doc, out userName);
                string projectName;
                DreamParser.UnwrapProjectName(doc, out projectName);
                XDoc manifest;
                DreamParser.UnwrapManifest(doc, out manifest);
                Daldarix.Common.Interfaces.RenderOutputSettings.IRenderOutputSettings renderDefinition;
                QueueEngineDreamParser.UnwrapRenderDefinition(doc, out renderDefinition);
                RenderDeviceConfiguration deviceConfiguration;
                QueueEngineDreamParser.UnwrapDeviceConfiguration(doc, out deviceConfiguration);
                Guid jobId;
                QueueEngineDreamParser.UnwrapJobInfoJobId(doc, out jobId);
                JobInfo jobInfo;
                try
                {
                    // The cleaner is stopped while storage creates the job and its id is locked.
                    // The finally block restarts the cleaner whether or not AddJob or the lock
                    // throws.
                    renderCacheCleaner.Stop();
                    jobInfo = storageEngine.AddJob(userName, projectName, manifest, renderDefinition, deviceConfiguration, jobId);
                    // The lock marks the job as uploading in the cleaner. The upload features
                    // release it when storage throws during an upload.
                    renderCacheCleaner.LockUploadingJob(jobInfo.JobId);
                }
                finally
                {
                    renderCacheCleaner.Start();
                }
                Logger.InfoFormat("Added project to QueueService: {0}", projectName);
                // The JobInfo built by storage is returned as XML, which gives the caller the job
                // id to use in later upload and queue requests.
                response.Return(DreamMessage.Ok(QueueEngineDreamParser.WrapJobInfo(jobInfo)));
            }
            else
            {
                // This branch is also taken when the request has no document. The caller gets an
                // empty 200 response rather than an error.
                Logger.WarnFormat("Denied attempt to AddJob from host: {0} when running a LocalOnlyQueue", request.Headers.Host);
                response.Return(DreamMessage.Ok());
            }
            yield break;
        }

        // Passes the unwrapped JobInfo to the scheduler singleton's UpdateJob. The response is an
        // empty 200 in every case, so the caller cannot tell whether an update happened.
        [DreamFeature("POST:Update", "Update an existing job")]
        public IEnumerator<IYield> UpdateJob(DreamContext context, DreamMessage request, Result<DreamMessage> response)
        {
            if (request.HasDocument && IsAllowed(request.Headers.Host))
            {
                JobInfo jobInfo;
                if (QueueEngineDreamParser.UnwrapJobInfo(request.ToDocument(), out jobInfo) && jobInfo != null)
                {
                    Logger.InfoFormat("Updating project: {0}, job {1}", jobInfo.ProjectName, jobInfo.JobId);
                    ProcessorScheduler.Instance.UpdateJob(jobInfo);
                }
                response.Return(DreamMessage.Ok());
            }
            else
            {
                response.Return(DreamMessage.Ok());
            }
            yield break;
        }

        // Same flow as UpdateJob, but calls the scheduler's EditJob. It also answers with an empty
        // 200 in every case.
        [DreamFeature("POST:Edit", "Edit an existing job")]
        public IEnumerator<IYield> EditJob(DreamContext context, DreamMessage request, Result<DreamMessage> response)
        {
            if (request.HasDocument && IsAllowed(request.Headers.Host))
            {
                JobInfo jobInfo;
                if (QueueEngineDreamParser.UnwrapJobInfo(request.ToDocument(), out jobInfo) && jobInfo != null)
                {
                    Logger.InfoFormat("Updating project: {0}, job {1}", jobInfo.ProjectName, jobInfo.JobId);
                    ProcessorScheduler.Instance.EditJob(jobInfo);
                }
                response.Return(DreamMessage.Ok());
            }
            else
            {
                response.Return(DreamMessage.Ok());
            }
            yield break;
        }

        // The combined condition short-circuits, so the document is parsed only for allowed hosts
        // that sent one. The response is 200 whether or not the job reached the queue engine.
        [DreamFeature("POST:Queue", "Add a fully uploaded job to the queue")]
        internal IEnumerator<IYield> QueueJob(DreamContext context, DreamMessage request, Result<DreamMessage> response)
        {
            JobInfo jobInfo;

            if (request.HasDocument && IsAllowed(request.Headers.Host) && QueueEngineDreamParser.UnwrapJobInfo(request.ToDocument(), out jobInfo) && jobInfo != null)
            {
                Logger.InfoFormat("Enqueueing uploaded project: {0}, job {1}", jobInfo.ProjectName, jobInfo.JobId);
                queueEngine.AddToQueue(jobInfo);
            }
            response.Return(DreamMessage.Ok());
            yield break;
        }

        // The user and project values are unwrapped, but the missing-file list is looked up from
        // storage by job id alone.
        [DreamFeature("POST:MissingFiles", "Get a list of the files that the server doesn't have for this job")]
        internal IEnumerator<IYield> GetMissingFilesForJob(DreamContext context, DreamMessage request, Result<DreamMessage> response)
        {
            if (request.HasDocument && IsAllowed(request.Headers.Host))
            {
                var doc = request.ToDocument();

                string userName;
                DreamParser.UnwrapUserId(doc, out userName);
                string projectName;
                DreamParser.UnwrapProjectName(doc, out projectName);
                Guid jobId;
                QueueEngineDreamParser.UnwrapJobId(doc, out jobId);

                // The storage engine's XDoc is returned as the response body without change.
                XDoc missingFiles = storageEngine.GetMissingFilesList(jobId);

                response.Return(DreamMessage.Ok(missingFiles));
            }
            else
            {
                response.Return(DreamMessage.Ok());
            }
            yield break;
        }

        // Uses the non-short-circuit & so every parser runs and every out parameter is assigned.
        // With &&, the method would not compile, because a later out parameter could be left
        // unassigned. The result is true only when all five unwraps succeed.
        private bool UnwrapJobInfo(XDoc requestDocument, out string userName, out string projectName, out string relativeFileName, out string directorySeparator, out Guid jobId)
        {
            return
                DreamParser.UnwrapUserId(requestDocument, out userName) &
                DreamParser.UnwrapProjectName(requestDocument, out projectName) &
                DreamParser.UnwrapFilePath(requestDocument, out relativeFileName) &
                DreamParser.UnwrapDirectorySeparator(requestDocument, out directorySeparator) &
                QueueEngineDreamParser.UnwrapJobId(requestDocument, out jobId);

        }

        // Stores one file's bytes for a job at its relative path, using the sender's directory
        // separator.
        [DreamFeature("POST:Upload", "Upload a file for a specified job")]
        internal IEnumerator<IYield> UploadFileForJob(DreamContext context, DreamMessage request, Result<DreamMessage> response)
        {
            if (!request.HasDocument || !IsAllowed(request.Headers.Host))
            {
                Logger.Info("Upload not allowed");
                response.Return(DreamMessage.Ok());
                yield break ;
            }
            var doc = request.ToDocument();

            string userName;
            string projectName;
            string relativeFileName;
            string directorySeparator;
            Guid jobId;
            byte[] bytes;
            // The & again makes both the job-info unwrap and the byte unwrap run. If either fails,
            // the caller gets an empty 200, unlike UploadReference, which answers 500.
            if( !(UnwrapJobInfo(doc, out userName, out projectName, out relativeFileName, out directorySeparator, out jobId) & 
                DreamParser.UnwrapFileBytes(doc, out bytes)))
            {
                response.Return(DreamMessage.Ok());
                yield break;
            }

            // Stays false unless storage returns true, so both a thrown exception and a false
            // return lead to the 500 below.
            bool completedUpload = false;
            try
            {
                Logger.DebugFormat("Uploading file for project: {0}, job {1}", projectName, jobId.ToString());
                completedUpload = storageEngine.UploadFile(userName, projectName, jobId, relativeFileName, 
                    directorySeparator, bytes);
            }
            catch(Exception ex)
            {
                Logger.Error("Error uploading file, cancelling: ", ex);
                // Only the exception path releases the job's uploading lock in the cleaner. A
                // false return from storage leaves the lock in place.
                renderCacheCleaner.UnlockUploadingJob(jobId);
            }
            
            // Example: storage returns true gives 200; storage throws gives a logged error, an
            // unlock, and 500.
            if (completedUpload)
            {
                response.Return(DreamMessage.Ok());
            }
            else
            {
                Logger.Info("Upload failed!!!");
                response.Return(DreamMessage.InternalError());
            }
        }

        // Same flow as UploadFileForJob, but storage receives a reference string instead of the
        // file bytes. A failed unwrap here is logged and answered with 500.
        [DreamFeature("POST:UploadReference", "Upload a file as a reference, if file is to large to be send directly.")]
        internal IEnumerator<IYield> UploadReferenceForJob(DreamContext context, DreamMessage request, Result<DreamMessage> response)
        {
            if (!request.HasDocument || !IsAllowed(request.Headers.Host))
            {
                Logger.Info("Upload not allowed");
                response.Return(DreamMessage.Ok());
                yield break;
            }
            var doc = request.ToDocument();

            string userName;
            string projectName;
            string relativeFileName;
            string directorySeparator;
            string reference;
            Guid jobId;
            if (!(UnwrapJobInfo(doc, out userName, out projectName, out relativeFileName, out directorySeparator, out jobId) &
                DreamParser.UnwrapFileReference(doc, out reference)))
            {
                Logger.Error("Upload failed to unwrap job information");   
                response.Return(DreamMessage.InternalError());
                yield break;
            }

            bool completedUpload = false;
            try
            {
                Logger.DebugFormat("Uploading reference for project: {0}, job {1}", projectName, jobId.ToString());
                completedUpload = storageEngine.UploadReference(userName, projectName, jobId, relativeFileName,
                    directorySeparator, reference);
            }
            catch (Exception ex)
            {
                Logger.Error("Error uploading reference, cancelling: ", ex);
                // As with direct uploads, the lock taken by AddJob is released only when storage
                // throws.
                renderCacheCleaner.UnlockUploadingJob(jobId);
            }

            if (completedUpload)
            {
                response.Return(DreamMessage.Ok());
            }
            else
            {
                Logger.Info("Upload failed!!!");
                response.Return(DreamMessage.InternalError());
            }
        }

        // Asks the scheduler to remove the job by id. The response is 200 once the id is
        // unwrapped.
        [DreamFeature("POST:Remove", "Remove a job from the queue")]
        internal IEnumerator<IYield> RemoveJob(DreamContext context, DreamMessage request, Result<DreamMessage> response)
        {
            if (request.HasDocument && IsAllowed(request.Headers.Host))
            {
                Guid jobId;
                if(QueueEngineDreamParser.UnwrapJobId(request.ToDocument(), out jobId))
                {
                    Logger.InfoFormat("Removing job: {0}", jobId);
                    scheduler.RemoveJob(jobId);
                    response.Return(DreamMessage.Ok());
                }

            }
            else
            {
                response.Return(DreamMessage.Ok());
            }
            yield break;
        }

        // Wraps the scheduler's status for the job id as XML.
        [DreamFeature("POST:JobStatus", "Get job status")]
        internal IEnumerator<IYield> GetJobStatus(DreamContext context, DreamMessage request, Result<DreamMessage> response)
        {
            if (request.HasDocument && IsAllowed(request.Headers.Host))
            {
                Guid jobId;
                if (QueueEngineDreamParser.UnwrapJobId(request.ToDocument(), out jobId))
                {
                    var statusDoc = QueueEngineDreamParser.WrapStatus(scheduler.GetJobStatus(jobId));
                    response.Return(DreamMessage.Ok(statusDoc));
                }
            }
            else
            {
                response.Return(DreamMessage.Ok());
            }
            yield break;
        }

        // The scheduler returns a processor status only for jobs it has one for. A null status
        // gives an empty 200, otherwise the current resolution is wrapped.
        [DreamFeature("POST:CurrentResolution", "Gets the current resolution of the render target")]
        internal IEnumerator<IYield> GetCurrentResolution(DreamContext context, DreamMessage request, Result<DreamMessage> response)
        {
            if (request.HasDocument && IsAllowed(request.Headers.Host))
            {
                Guid jobId;
                if (QueueEngineDreamParser.UnwrapJobId(request.ToDocument(), out jobId))
                {
                    var status = scheduler.GetProcessorStatus(jobId);
                    response.Return(status != null 
                        ? DreamMessage.Ok(QueueEngineDreamParser.WrapGetCurrentResolution(status.CurrentResolution))
                        : DreamMessage.Ok());
                }
                else
                {
                    response.Return(DreamMessage.Ok());
                }
            }
            else
            {
                response.Return(DreamMessage.Ok());
            }
            yield break;
        }



        // Builds a "Thumbnail" document with one "image-data" child that holds the value storage
        // returns for the job.
        [DreamFeature("POST:Thumbnail", "Get a thumbnail")]
        internal IEnumerator<IYield> GetJobThumbnail(DreamContext context, DreamMessage request, Result<DreamMessage> response)
        {
            if (request.HasDocument && IsAllowed(request.Headers.Host))
            {
                Guid jobId;
                if (QueueEngineDreamParser.UnwrapJobId(request.ToDocument(), out jobId))
                {
                    var thumbnailDoc = new XDoc("Thumbnail");

                    thumbnailDoc.Start("image-data").Value(storageEngine.GetThumbnail(jobId))
                        .End();

                    response.Return(DreamMessage.Ok(thumbnailDoc));
                }
            }
            else
            {
                response.Return(DreamMessage.Ok());
            }
            yield break;
        }

        // Looks up job info in two places and adds live processor status to it. The queue engine's
        // in-memory copy is tried first, then the JobInfo XML file that storage names for the job
        // id. Example: a job no longer held by the queue engine but with a saved file is
        // deserialized from that file, given the scheduler's status (possibly null), and returned.
        [DreamFeature("POST:JobInfo", "Get job info")]
        internal IEnumerator<IYield> GetJobInfo(DreamContext context, DreamMessage request, Result<DreamMessage> response)
        {
            if (request.HasDocument && IsAllowed(request.Headers.Host))
            {
                Guid jobId;
                if (QueueEngineDreamParser.UnwrapJobId(request.ToDocument(), out jobId))
                {
                    // Check that queueEngine still holds this file. If not, see if it persists on the hard drive
                    var jobInfo = queueEngine.GetJobInfo(jobId);
                    if(jobInfo == null)
                    {
                        Logger.InfoFormat("JobId {0} not in QueueEngine's internalQueue. Retrieving from xml file", jobId.ToString());
                        // Try and retrieve the file
                        string filePath = StorageEngine.GetJobInfoAbsoluteFilename(jobId);
                        // An empty or null path means there is no saved job info, and the caller
                        // gets an empty 200.
                        if(!string.IsNullOrEmpty(filePath))
                        {
                            // XDocFactory loads the file as XML, and JobInfo.DeSerialize rebuilds
                            // the object from it.
                            jobInfo = JobInfo.DeSerialize(XDocFactory.LoadFrom(filePath, MimeType.XML));
                            Logger.InfoFormat("Have jobInfo for project {0}",jobInfo.ProjectName);
                        }
                        else
                        {
                            response.Return(DreamMessage.Ok());
                        }
                    }
                    if(jobInfo != null)
                    {
                        var status = scheduler.GetProcessorStatus(jobId);
                        // The status is attached even when it is null. The null case is only
                        // logged as a warning, and the job info is still returned.
                        jobInfo.ProcessorStatus = status;
                        if(status == null)
                        {
                            Logger.WarnFormat("JobInfo has null processorStatus for project {0}, job {1}", jobInfo.ProjectName, jobInfo.JobId);
                        }
                        response.Return(DreamMessage.Ok(QueueEngineDreamParser.WrapJobInfo(jobInfo)));
                    }
                }
            }
            else
            {
                response.Return(DreamMessage.Ok());
            }
            yield break;
        }

        [DreamFeature("POST:ElapsedTime", "Get the jobs elapsed time")]
        internal IEnumerator<IYield> GetJobElapsedTime(DreamContext context, DreamMessage request, Result<DreamMessage> response)
        {
            if (request.HasDocument && IsAllowed(request.Headers.Host))
            {
                Guid jobId;
                if (QueueEngineDreamParser.UnwrapJobId(request.ToDocument(), out jobId))
                {
                    var status = scheduler.GetProcessorStatus(jobId);
                    response.Return(status != null ?
                        DreamMessage.Ok(QueueEngineDreamParser.WrapElapsedTime(status.ElapsedTime, status.TimeRemaining)) :
                        DreamMessage.Ok());
                }
                else
                {
                    response.Return(DreamMessage.Ok());
                }
            }
            else
            {
                response.Return(DreamMessage.Ok());
            }
            yield break;
        }

        [DreamFeature("POST:Progress", "Get the jobs integer progreess 1 - 100")]
        internal IEnumerator<IYield> GetJobProgress(DreamContext context, DreamMessage request, Result<DreamMessage> response)
        {
            if (request.HasDocument && IsAllowed(request.Headers.Host))
            {
                Guid jobId;
                if (QueueEngineDreamParser.UnwrapJobId(request.ToDocument(), out jobId))
                {
                    var status = scheduler.GetProcessorStatus(jobId);
                    response.Return(status != null ?
                        DreamMessage.Ok(QueueEngineDreamParser.WrapProgress(status.Progress)) :
                        DreamMessage.Ok());
                }
                else
                {
                    response.Return(DreamMessage.Ok());
                }
            }
            else
            {
                response.Return(DreamMessage.Ok());
            }
            yield break;
        }

        // Sends back the job's output zip as a file response.
        [DreamFeature("POST:JobOutput", "Get links to all the job output files")]
        internal IEnumerator<IYield> GetJobOutput(DreamContext context, DreamMessage request, Result<DreamMessage> response)
        {
            if (request.HasDocument && !request.ToDocument().IsEmpty && IsAllowed(request.Headers.Host))
            {
                Guid jobId;
                if (QueueEngineDreamParser.UnwrapJobId(request.ToDocument(), out jobId))
                {
                    var absoluteFileName = StorageEngine.GetJobOutputZipAbsoluteFilename(jobId);
                    // Give it a chance to catch up with the channel write
                    if(!File.Exists(absoluteFileName))
                    {
                        // The handler thread blocks for 500 ms at most once before the second
                        // existence check. A zip still absent after that gives 404.
                        Thread.Sleep(500);
                    }
                    response.Return(File.Exists(absoluteFileName) ? 
                        DreamMessage.FromFile(absoluteFileName) : DreamMessage.NotFound("File not found"));
                }
            }
            yield break;
        }


        // Switches the whole queue between paused and running. NotRunning is ignored, and a
        // request for the current state answers NotModified.
        [DreamFeature("POST:QueueStatus", "Pause/Resume processing of jobs.")]
        internal IEnumerator<IYield> SetQueueStatus(DreamContext context, DreamMessage request, Result<DreamMessage> response)
        {
            if (request.HasDocument && !request.ToDocument().IsEmpty && IsAllowed(request.Headers.Host))
            {
                string userName;
                QueueStatus updatedQueueStatus;
                if (QueueEngineDreamParser.UnwrapUserIdAndQueueStatus(request.ToDocument(),
                                                                      out userName,
                                                                      out updatedQueueStatus))
                                                                      
                {
                    // Example: the state is Paused and the request says Running. The scheduler is
                    // started unpaused, the state becomes Running, and the reply is 200. Asking
                    // for Paused again then returns NotModified.
                    if (updatedQueueStatus != QueueStatus.NotRunning &&
                        updatedQueueStatus != queueStatus)
                    {
                        Logger.InfoFormat("Changing status from {0} to {1}", queueStatus, updatedQueueStatus);
                        // The static state is updated before the scheduler call, so it already
                        // shows the new value if that call throws.
                        queueStatus = updatedQueueStatus;
                        if (updatedQueueStatus == QueueStatus.Paused)
                        {
                            // Pausing stops the scheduler entirely. Resuming below starts it again
                            // with the configured endpoint and its pause flag off.
                            scheduler.Stop();
                        }
                        else if (updatedQueueStatus == QueueStatus.Running)
                        {
                            scheduler.Start(queueEngine, Properties.Settings.Default.QueueEndpoint, false);
                        }

                        response.Return(DreamMessage.Ok());
                    }
                    else
                    {
                        response.Return(DreamMessage.NotModified());
                    }
                }
                else
                {
                    response.Return(DreamMessage.NotModified());
                }
            }
            yield break;
        }

        // As a GET, this needs no request document, only an allowed host. It reports the static
        // queue state.
        [DreamFeature("GET:QueueStatus", "Get running status of queue.")]
        internal IEnumerator<IYield> GetQueueStatus(DreamContext context, DreamMessage request, Result<DreamMessage> response)
        {
            if (IsAllowed(request.Headers.Host))
            {
                // Before Start runs, this state is NotRunning.
                var doc = QueueEngineDreamParser.WrapQueueStatus(queueStatus);
                response.Return(DreamMessage.Ok(doc));
            }
            else
            {
                response.Return(DreamMessage.Ok());
            }
            yield break;
        }

        // Returns the queue engine's job ids for the user named in the request, wrapped as a job
        // list.
        [DreamFeature("POST:JobList", "Get jobs in order for particular user.")]
        internal IEnumerator<IYield> GetJobList(DreamContext context, DreamMessage request, Result<DreamMessage> response)
        {
            string userName;
            if (request.HasDocument && !request.ToDocument().IsEmpty && IsAllowed(request.Headers.Host) &&
                DreamParser.UnwrapUserId(request.ToDocument(), out userName))
            {
                var jobIdListDoc = QueueEngineDreamParser.WrapJobList(queueEngine.GetJobIdList(userName));
                response.Return(DreamMessage.Ok(jobIdListDoc));
            }
            yield break;
        }

        // Passes the unwrapped id list to the queue engine as the new job order. No user name is
        // read here.
        [DreamFeature("PUT:JobList", "Set the job order for particular user.")]
        internal IEnumerator<IYield> SetJobList(DreamContext context, DreamMessage request, Result<DreamMessage> response)
        {
            IList<Guid> jobIds;
            if (request.HasDocument && !request.ToDocument().IsEmpty && IsAllowed(request.Headers.Host) &&
                QueueEngineDreamParser.UnwrapJobList(request.ToDocument(), out jobIds))
            {
                queueEngine.SetJobIdOrder(jobIds);
                response.Return(DreamMessage.Ok());
            }
            yield break;
        }

        // The job id is read and passed to the cleaner as a string, together with the user and
        // project names.
        [DreamFeature("PUT:ClearUserProjectJob", "Clear a single job identified by user, project, job ID.")]
        internal IEnumerator<IYield> ClearUserProjectJob(DreamContext context, DreamMessage request, Result<DreamMessage> response)
        {
            string username, projectName, guidString;
            if (request.HasDocument && !request.ToDocument().IsEmpty && IsAllowed(request.Headers.Host) &&
                QueueEngineDreamParser.UnwrapUserProjectJob(request.ToDocument(), out username, out projectName, out guidString))
            {
                renderCacheCleaner.ClearUserProjectJob(username, projectName, guidString);
                response.Return(DreamMessage.Ok());
            }
            yield break;
        }

        // Asks the cleaner to clear one job by its Guid.
        [DreamFeature("PUT:ClearJob", "Clear a single job.")]
        internal IEnumerator<IYield> ClearJob(DreamContext context, DreamMessage request, Result<DreamMessage> response)
        {
            Guid jobId;
            if (request.HasDocument && !request.ToDocument().IsEmpty && IsAllowed(request.Headers.Host) &&
                QueueEngineDreamParser.UnwrapJobId(request.ToDocument(), out jobId))
            {
                renderCacheCleaner.ClearJob(jobId);
                response.Return(DreamMessage.Ok());
            }
            yield break;
        }

        // Hands the unwrapped id list to the cleaner's inclusive clear.
        [DreamFeature("PUT:ClearJobsInclusive", "Set the job order for particular user.")]
        internal IEnumerator<IYield> ClearJobsInclusive(DreamContext context, DreamMessage request, Result<DreamMessage> response)
        {
            IList<Guid> jobIds;
            if (request.HasDocument && !request.ToDocument().IsEmpty && IsAllowed(request.Headers.Host) &&
                QueueEngineDreamParser.UnwrapJobList(request.ToDocument(), out jobIds))
            {
                renderCacheCleaner.ClearJobsInclusive(jobIds);
                response.Return(DreamMessage.Ok());
            }
            yield break;
        }

        // Hands the unwrapped id list to the cleaner's exclusive clear.
        [DreamFeature("PUT:ClearJobsExclusive", "Set the job order for particular user.")]
        internal IEnumerator<IYield> ClearJobsExclusive(DreamContext context, DreamMessage request, Result<DreamMessage> response)
        {
            IList<Guid> jobIds;
            if (request.HasDocument && !request.ToDocument().IsEmpty && IsAllowed(request.Headers.Host) &&
                QueueEngineDreamParser.UnwrapJobList(request.ToDocument(), out jobIds))
            {
                renderCacheCleaner.ClearJobsExclusive(jobIds);
                response.Return(DreamMessage.Ok());
            }
            yield break;
        }

        // The unwrapped string-to-string dictionary is added to the cleaner's purge list.
        [DreamFeature("PUT:JobPurgeList", "Sends list of jobs to purge from cache.")]
        internal IEnumerator<IYield> SetJobPurgeList(DreamContext context, DreamMessage request, Result<DreamMessage> response)
        {
            Dictionary<string, string> userNameProductNameList;
            if (request.HasDocument && !request.ToDocument().IsEmpty && IsAllowed(request.Headers.Host) &&
                QueueEngineDreamParser.UnwrapProjectJobList(request.ToDocument(), out userNameProductNameList))
            {
                renderCacheCleaner.AddToPurgeList(userNameProductNameList);
                response.Return(DreamMessage.Ok());
            }
            yield break;
        }

        // The same dictionary format feeds the cleaner's exclusion list instead of its purge list.
        [DreamFeature("PUT:JobPurgeExclusionList", "Sends list of jobs to exclude from general purge from cache.")]
        internal IEnumerator<IYield> JobPurgeExclusionList(DreamContext context, DreamMessage request, Result<DreamMessage> response)
        {
            Dictionary<string, string> userNameProductNameList;
            if (request.HasDocument && !request.ToDocument().IsEmpty && IsAllowed(request.Headers.Host) &&
                QueueEngineDreamParser.UnwrapProjectJobList(request.ToDocument(), out userNameProductNameList))
            {
                renderCacheCleaner.AddToPurgeExclusionList(userNameProductNameList);
                response.Return(DreamMessage.Ok());
            }
            yield break;
        }

        // Returns the queue engine's position record for the job. A null position gives an empty
        // 200.
        [DreamFeature("POST:JobPosition", "Get this jobs position in the queue relative to all other jobs on the same step")]
        internal IEnumerator<IYield> GetJobPosition(DreamContext context, DreamMessage request, Result<DreamMessage> response)
        {
            if (request.HasDocument && !request.ToDocument().IsEmpty && IsAllowed(request.Headers.Host))
            {
                Guid jobGuid;
                if (QueueEngineDreamParser.UnwrapJobId(request.ToDocument(), out jobGuid))
                {
                    var jobPosition = queueEngine.GetJobPosition(jobGuid);
                    if (jobPosition != null)
                    {
                        var jobPositionDoc = QueueEngineDreamParser.WrapJobPosition(jobPosition);
                        response.Return(DreamMessage.Ok(jobPositionDoc));
                    }
                    else
                    {
                        response.Return(DreamMessage.Ok());
                    }
                }
            }
            else
            {
                response.Return(DreamMessage.Ok());
            }
            yield break;
        }

        // Calls the queue engine's PauseJob first, for any host. If that returns false, the
        // scheduler's PauseJob is used, and only for hosts that pass IsAllowed. A request without
        // a document, or with an empty one, gets NotModified.
        [DreamFeature("POST:Pause", "Pause a queued job")]
        internal IEnumerator<IYield> PauseJob(DreamContext context, DreamMessage request, Result<DreamMessage> response)
        {
            if (request.HasDocument && !request.ToDocument().IsEmpty)
            {
                Guid jobId;
                if (QueueEngineDreamParser.UnwrapJobId(request.ToDocument(), out jobId))
                {
                    if (queueEngine.PauseJob(jobId))
                    {
                        response.Return(DreamMessage.Ok());
                    }
                    else if(IsAllowed(request.Headers.Host))
                    {
                        // Pauses jobs that are already running
                        scheduler.PauseJob(jobId);
                        response.Return(DreamMessage.Ok());
                    }
                }
            }
            else
            {
                response.Return(DreamMessage.NotModified());
            }
            yield break;
        }

        // The request carries a full JobInfo, which the queue engine receives when unpausing. The
        // reply is 200 only when the engine reports success.
        [DreamFeature("POST:Unpause", "Unpause a queued job and pass in an updated JobInfo for the job")]
        internal IEnumerator<IYield> UnpauseJob(DreamContext context, DreamMessage request, Result<DreamMessage> response)
        {
            if (request.HasDocument && !request.ToDocument().IsEmpty && IsAllowed(request.Headers.Host))
            {
                JobInfo jobInfo;
                if (QueueEngineDreamParser.UnwrapJobInfo(request.ToDocument(), out jobInfo))
                {
                    if (queueEngine.UnpauseJob(jobInfo))
                    {
                        response.Return(DreamMessage.Ok());
                    }
                }
            }
            else
            {
                response.Return(DreamMessage.NotModified());
            }
            yield break;
        }


        /// <summary>
        /// Basic monitor service that is available to the public
        /// </summary>
        [DreamFeature("GET:PublicMonitor", "Public GET method to monitor service and test permissions.")]
        public IEnumerator<IYield> PublicMonitor(DreamContext context, DreamMessage request, Result<DreamMessage> response)
        {
            var doc = new XDoc("info")
                .Start("description")
                .Value("Public monitor method: It works!")
                .End();
            response.Return(DreamMessage.Ok(doc));
            yield break;
        }

        /// <summary>
        /// Basic internal monitor service. Tests credentials.
        /// </summary>
        [DreamFeature("GET:InternalMonitor", "Internal GET method to monitor service and test permissions.")]
        internal IEnumerator<IYield> InternalMonitor(DreamContext context, DreamMessage request, Result<DreamMessage> response)
        {
            var doc = new XDoc("info")
                .Start("description")
                .Value("Internal monitor method: It works!")
                .End()
                .Start("current-user-username").Value(context.User.Identity.Name).End();
            response.Return(DreamMessage.Ok(doc));
            yield break;
        }

        // Unwraps a whole JobInfo but passes only its job id to the scheduler's SaveJob.
        [DreamFeature("POST:SaveUnfinishedOutput", "Get the output of the progress during a render.")]
        internal IEnumerator<IYield> GetUnfinishedOutput(DreamContext context, DreamMessage request, Result<DreamMessage> response)
        {
            JobInfo jobInfo;

            if (request.HasDocument && !request.ToDocument().IsEmpty && IsAllowed(request.Headers.Host)
                && QueueEngineDreamParser.UnwrapJobInfo(request.ToDocument(), out jobInfo))
            {
                scheduler.SaveJob(jobInfo.JobId);
                response.Return(DreamMessage.Ok());
            }
            yield break;
        }

        // Reads the file name the scheduler reports for the job's unfinished render. A null or
        // empty name gives no thumbnail. Otherwise storage loads that file into the same
        // Thumbnail/image-data shape as the Thumbnail feature.
        [DreamFeature("POST:UnfinishedJobOutput", "Get unfinished job output file")]
        internal IEnumerator<IYield> GetUnfinishedJobOutput(DreamContext context, DreamMessage request, Result<DreamMessage> response)
        {
            if (request.HasDocument && IsAllowed(request.Headers.Host))
            {
                Guid jobId;
                if (QueueEngineDreamParser.UnwrapJobId(request.ToDocument(), out jobId))
                {
                    var saveFileName = scheduler.GetUnfinishedRenderSaveFileName(jobId);
                    if (!string.IsNullOrEmpty(saveFileName))
                    {
                        var thumbnailDoc = new XDoc("Thumbnail");
                        thumbnailDoc.Start("image-data").Value(storageEngine.GetRenderProgressOutput(saveFileName))
                            .End();
                        response.Return(DreamMessage.Ok(thumbnailDoc));
                    }
                }
            }
            else
            {
                response.Return(DreamMessage.Ok());
            }
            yield break;
        }

        /// <summary>
        /// Use this to test the port and to check if the client is on a blocked IP address.
        /// </summary>
        [DreamFeature("POST:Test", "Returns some text for snooping")]
        public IEnumerator<IYield> Test(DreamContext context, DreamMessage request, Result<DreamMessage> response)
        {
            response.Return(DreamMessage.Ok(MimeType.TEXT, "Test returned some text"));
            yield break;
        }
        #endregion

        // && binds tighter than ||, so a local queue allows every host. Otherwise the Host header
        // must contain "localhost" and each Dream client IP must parse as a loopback address. An
        // empty client-IP array passes, because Array.TrueForAll returns true for no elements. An
        // entry IPAddress.Parse cannot read throws FormatException.
        private bool IsAllowed(string host)
        {
            return (IsLocalQueue || host.Contains("localhost") && Array.TrueForAll(DreamContext.Current.Request.Headers.DreamClientIP, ip => IPAddress.IsLoopback(IPAddress.Parse(ip))));
        }

        // Refers to the same singleton that UpdateJob and EditJob reach through
        // ProcessorScheduler.Instance, so both paths act on one scheduler.
        private readonly ProcessorScheduler scheduler = ProcessorScheduler.Instance;
        /// <summary>
        /// Process the queue
        /// </summary>
        private static readonly IQueueEngine queueEngine = new QueueEngine();
        private static readonly StorageEngine storageEngine = new StorageEngine();

        // Static, so every service instance reports and changes the same state.
        private static QueueStatus queueStatus = QueueStatus.NotRunning;

        // Starts as true, but Start always overwrites it from config.
        private static bool IsLocalQueue = true;
        // Shared cleaner that Start and Stop run, AddJob pauses around job creation, and the
        // upload features unlock jobs in.
        private static readonly RenderCacheCleaner renderCacheCleaner = new RenderCacheCleaner();

        // In a static field initializer, GetCurrentMethod returns the type's static constructor,
        // whose DeclaringType is this class.
        private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
