/*
 * Copies a finished job's output files from its hashed storage folder to the job's public output
 * folder, then builds a zip of that public folder and reports the job complete. Start runs
 * ProcessOutput synchronously on the calling thread. Kill only sets a flag, which the copy loop
 * checks before each file. If the flag is set, the loop stops and raises the aborted event. IO,
 * argument, not-supported and access errors are turned into a failed event, and any other
 * exception propagates out of Start.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Daldarix.Cloud.Common;
using Daldarix.Cloud.Common.Server;
using Daldarix.Common.Base.General;
using Daldarix.LocalizationResources.QueueResources;
using Daldarix.QueueServer.Common.Interfaces;

namespace Daldarix.QueueServer.Common
{
    public class LocalDiskOutputProcessor : BaseProcessor, IOutputProcessor
    {
        /// <summary>
        /// Holds the latest progress text: first the count of files found, then the name of the
        /// file being copied.
        /// </summary>
        private string internalStatus;
        /// <summary>
        /// Set by Kill and read by the copy loop before each file, so a file copy that has already
        /// started is finished first.
        /// </summary>
        private bool killPending;

        public override void Start(JobInfo job)
        {
            base.Start(job);
            ProcessOutput(job);
        }

        /// <summary>
        /// Implements the IOutputProcessor Interface.
        /// </summary>
        /// <param name="job">The JobInfo details.</param>
        public void ProcessOutput(JobInfo job)
        {
            try
            {
                // Grab the job output path
                string jobOutputPath = StorageEngine.GetHashedJobOutputPath(job.UserName, job.ProjectName,
                    job.JobId);

                // Grab all the files from the job output directory
                string[] files = LongDirectory.GetFiles(jobOutputPath, "*.*", SearchOption.AllDirectories);

                // Update the status message...
                internalStatus =
                    string.Format(
                        QueueResource.QueueServer_LocalDiskOutputProcessor_Found_output_files_StatusMessage,
                        files.Length, job.JobId);

                // Get the public job output path from the StorageEngine
                string publicPath = StorageEngine.GetPublicJobOutputPath(job.JobId);

                // The root folder is ensured before the loop so it exists even when there are no
                // files; in that case only an empty zip is produced.
                StorageEngine.MandateDirectoryExists(publicPath);

                // Copy all files to their new location
                foreach (string sourceFile in files)
                {
                    // The kill flag is checked per file, so one file copy already in progress
                    // always finishes before the abort is seen.
                    if (killPending == false)
                    {
                        string fileName = Path.GetFileName(sourceFile);
                        internalStatus =
                            string.Format(
                                QueueResource.QueueServer_LocalDiskOutputProcessor_Copying_to_public_share_StatusMessage,
                                fileName);
                        string sourceFilePath = Path.GetDirectoryName(sourceFile);
                        // Maps the source folder into the public tree by swapping the job output
                        // prefix. For example, with jobOutputPath "D:\jobs\a" and publicPath
                        // "P:\pub\a", the folder "D:\jobs\a\frames" becomes "P:\pub\a\frames".
                        string destFilePath = sourceFilePath.Replace(jobOutputPath, publicPath);

                        StorageEngine.MandateDirectoryExists(destFilePath);

                        // When destFilePath is rooted, Path.Combine drops publicPath, so the
                        // result is destFilePath plus the file name.
                        string destFile = Path.Combine(publicPath, Path.Combine(destFilePath, fileName));

                        // Skips the job's thumbnail file. Both paths are lower-cased first, so the
                        // match ignores letter case.
                        if (sourceFile.ToLowerInvariant() !=
                            StorageEngine.GetJobThumbnailAbsoluteFilename(job.JobId).ToLowerInvariant())
                        {
                            // The true argument overwrites any file already present at the
                            // destination.
                            LongFile.Copy(sourceFile, destFile, true);
                        }
                    }
                    else
                    {
                        InvokeProcessAborted();
                        // After an abort, processing ends; no zip is built and the job is not
                        // marked Complete.
                        return;
                    }
                }

                // Runs only after every file was processed without a kill, because an abort
                // returns from inside the loop.
                CreateOutputZipFile(job.JobId);

                // Both the processor status and the job record are set to Complete before the
                // completion event is raised.
                CurrentJob.ProcessorStatus.JobStatus = JobStatus.Complete;
                CurrentJob.JobStatus = JobStatus.Complete;
                InvokeProcessComplete();
            }
            catch (IOException ioEx)
            {
                InvokeProcessFailed(ioEx);
            }
            catch (NotSupportedException notSupportedEx)
            {
                InvokeProcessFailed(notSupportedEx);
            }
            catch (ArgumentException argEx)
            {
                InvokeProcessFailed(argEx);
            }
            catch (UnauthorizedAccessException unAuthorizedEx)
            {
                InvokeProcessFailed(unAuthorizedEx);
            }
        }

        /// <summary>
        /// Zips everything under the job's public output folder into the job's output archive,
        /// replacing any earlier archive.
        /// </summary>
        private static void CreateOutputZipFile(Guid jobId)
        {
            string publicPath = StorageEngine.GetPublicJobOutputPath(jobId);
            string zipFileName = StorageEngine.GetJobOutputZipAbsoluteFilename(jobId);

            if (File.Exists(zipFileName))
            {
                // Deleting first means ZipStorer.Create starts a new archive, not one holding
                // entries from an earlier run.
                File.Delete(zipFileName);
            }

            // Files are listed after the old archive is deleted and before the new one is created.
            // If the archive lives under publicPath, it is therefore not added to itself.
            string[] files = Directory.GetFiles(publicPath, "*.*", SearchOption.AllDirectories);

            using (ZipStorer zip = ZipStorer.Create(zipFileName, string.Empty))
            {
                foreach (string file in files)
                {
                    // The entry name is the path relative to the public folder. For example,
                    // "P:\pub\a\frames\f1.png" becomes "\frames\f1.png".
                    var entryPath = file.Replace(publicPath, string.Empty);
                    zip.AddFile(ZipStorer.Compression.Deflate, file, entryPath, string.Empty);
                }
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "willfully overridden from base class")]
        public override ProcessorStatus GetStatus()
        {
            // Reports Complete whenever status is queried, whatever stage the copy has reached.
            CurrentJob.ProcessorStatus.JobStatus = JobStatus.Complete;
            return CurrentJob.ProcessorStatus;
        }

        /// <summary>
        /// Requests that the copying of output files stops.
        /// </summary>
        public override void Kill()
        {
            killPending = true;
        }
    }
}
