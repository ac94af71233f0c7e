/*
 * Copies a job's files into its working bif directory by matching manifest hash entries against
 * hash files found in the job and project folders, then decides the outcome from what the manifest
 * still lacks. Start runs the whole copy synchronously on the caller's thread, after
 * BaseProcessor.Start has set CurrentJob and registered its metrics. ProcessJob reports through
 * the base class callbacks in one of three ways: complete, failed with no exception, or failed
 * with the exception recorded in metrics. Each copied data file travels with its .hash file, which
 * is copied first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Daldarix.Cloud.Common;
using Daldarix.Cloud.Common.Server;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.General;
using MindTouch.Xml;

namespace Daldarix.QueueServer.Common
{
    public class FileCopyProcessor : BaseProcessor
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public override void Kill()
        {
            // Every call throws, so callers cannot use Kill to stop this processor.
            throw new NotSupportedException();
        }

        public override void Start(JobInfo job)
        {
            // Order matters because base.Start sets CurrentJob, which ProcessJob writes status
            // into. Calling ProcessJob alone uses whatever an earlier Start left there; if that is
            // null, the NullReferenceException goes to InvokeProcessFailed.
            base.Start(job);
            ProcessJob(job);
        }

        public void ProcessJob(JobInfo job)
        {
            try
            {
                CurrentJob.JobStatus = JobStatus.InProgress;
                var manifest = StorageEngine.GetJobManifest(job.UserName, job.ProjectName, job.JobId);
                Logger.InfoFormat("Copying project: {0}, job: {1} to working directory", job.ProjectName, job.JobId);
                CopyFilesFromProjectToJobDirectory(job.UserName, job.ProjectName, job.JobId, manifest);

                // The missing list comes from a second GetJobHashFiles call made after the copy,
                // so files placed by the copy count as present.
                var missingBifFilesAndHashes =
                    StorageEngine.GenerateMissingFilesList(manifest, StorageEngine.GetJobHashFiles(job.UserName, job.ProjectName, job.JobId));

                if (missingBifFilesAndHashes.Count == 0)
                {
                    CurrentJob.ProcessorStatus.JobStatus = JobStatus.Complete;
                    CurrentJob.JobStatus = JobStatus.Complete;
                    Logger.InfoFormat("Copying complete. JobStatus: {0}", CurrentJob.JobStatus);
                    InvokeProcessComplete();
                }
                else
                {
                    // Exactly one missing entry whose key is thumb.png in any letter case still
                    // counts as success. For example, a lone Thumb.PNG passes, but thumb.png
                    // together with any other missing file fails.
                    if (missingBifFilesAndHashes.Count == 1 &&
                        missingBifFilesAndHashes.First().Key.ToString().ToLower() == "thumb.png")
                    {
                        CurrentJob.ProcessorStatus.JobStatus = JobStatus.Complete;
                        CurrentJob.JobStatus = JobStatus.Complete;
                        Logger.InfoFormat("Copying complete. Ignoring failed write to Thumb.png. JobStatus: {0}",
                            CurrentJob.JobStatus);
                        InvokeProcessComplete();
                    }
                    else
                    {
                        Logger.InfoFormat("File copy fail. Missing file count:L {0}",
                            missingBifFilesAndHashes.Count);

                        // Missing entries are only logged. The failure callback gets neither the
                        // list nor an exception, so metrics record just the Failure exit status.
                        foreach (var kvp in missingBifFilesAndHashes)
                        {
                            Logger.InfoFormat("    missing {0}",
                                kvp.Key);
                        }

                        InvokeProcessFailed();
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches exceptions from storage, copying or path handling. The exception's full
                // ToString text goes into metrics as an error element before ProcessFailed fires.
                InvokeProcessFailed(ex);
            }
        }

        private void CopyFilesFromProjectToJobDirectory(string userName, string projectName, Guid jobId, XDoc manifest)
        {
            // A null manifest skips copying, but ProcessJob still goes on to build the missing
            // list with it.
            if (manifest == null) return;

            // Here we create a list of hashes, with the full file name, e.g. output.bif.0100000.jpg
            var fileHashes = manifest["file-hashes/file-hash"]
                .Select(fileHashElement => fileHashElement);

            fileHashes = fileHashes.ToList();
            var jobHashFiles = StorageEngine.GetJobHashFiles(userName, projectName, jobId);
            var projectHashFiles = StorageEngine.GetProjectHashFiles(userName, projectName);

            // Job hash files come first, then project ones. GroupBy on FullName drops duplicate
            // paths and keeps the first one seen. With no job list, only project files are used.
            var allHashFiles = (jobHashFiles == null
                    ? projectHashFiles
                    : jobHashFiles.Concat(projectHashFiles))
                .GroupBy(fi => fi.FullName)
                .Select(g => g.First());

            // always a hash file
            var hashesOnDisk = new Dictionary<string, FileInfo>();
            foreach (var file in allHashFiles)
            {
                // The key is the base64 of each hash file's raw bytes, and manifest entries are
                // matched against it. If two files hold identical bytes, the later one overwrites,
                // so a project file wins over a job file with the same content. For example, bytes
                // 01 02 03 give the key AQID.
                hashesOnDisk[Convert.ToBase64String(LongFile.ReadAllBytes(file.FullName))] = file;
            }

            foreach (var fileHash in fileHashes)
            {
                // Only the file-name part of the manifest path is kept; the directory comes from
                // where the matching hash file sits. Entries whose inner text matches no key are
                // skipped and later appear in the missing list.
                var file = Path.GetFileName(fileHash["@file-name"].AsText);
                var hashText = fileHash.AsInnerText;
                if (hashesOnDisk.TryGetValue(hashText, out var hashFile))
                {
                    CopyMatchingFileIfNeeded(jobHashFiles, StorageEngine.GetHashedJobBifPath(userName, projectName, jobId), hashFile, file);
                }
            }
        }

        /// <summary>
        ///     Quick convenience method to conditionally copy a file
        ///     to the destination and its hash file.
        /// </summary>
        /// <param name="thisJobsHashFiles">The monitored files yet to process.</param>
        /// <param name="currentBifDirectory">The target directory.</param>
        /// <param name="sourceHashFile">The hash file.</param>
        /// <param name="expectedFileName">The file to compare the hash against.</param>
        private void CopyMatchingFileIfNeeded(IEnumerable<FileInfo> thisJobsHashFiles, string currentBifDirectory, FileInfo sourceHashFile, string expectedFileName)
        {
            var sourceDirectory = sourceHashFile.DirectoryName;
            var destinationFile = GetDestinationFileName(sourceHashFile, currentBifDirectory, expectedFileName);
            var destinationHashFileName = destinationFile + ".hash";
            // True when the source is one of this job's hash files but its name differs from the
            // destination's, e.g. job file a.jpg.hash copied as b.jpg.hash. FileInfo does not
            // override Equals, so this test and Contains below match only the same FileInfo
            // instances.
            var includeHashes = thisJobsHashFiles?.Where(file => file.Equals(sourceHashFile) && file.Name != Path.GetFileName(destinationHashFileName)).Any() == true;

            // Copies when there is no job list, when the source came from the project rather than
            // the job, or when a job file must be renamed. A job hash file that already has the
            // destination name is left alone.
            if ((thisJobsHashFiles == null || !thisJobsHashFiles.Contains(sourceHashFile)) || includeHashes)
            {
                // Both copies overwrite existing files.
                LongFile.Copy(sourceHashFile.FullName, destinationHashFileName, true);
                // The data file sits beside its hash file and is named by dropping the last
                // extension, e.g. frame.jpg.hash gives frame.jpg. At the destination it takes the
                // manifest's file name instead.
                var sourceFileName = Path.Combine(sourceDirectory, Path.GetFileNameWithoutExtension(sourceHashFile.FullName));
                LongFile.Copy(sourceFileName, destinationFile, true);
                Logger.InfoFormat("Copying file {0} to {1}", sourceFileName, destinationFile);
            }
        }

        private string GetDestinationFileName(FileInfo sourceHashFile, string currentBifDirectory, string expectedFileName)
        {
            string targetDir;
            // Only the last folder name of each path is compared, so any source folder with the
            // same name as the job bif folder counts as already in place.
            if (sourceHashFile.Directory.Name == new DirectoryInfo(currentBifDirectory).Name)
            {
                // If this file is in the target directory, it's already where we want it.
                targetDir = currentBifDirectory;
            }
            else
            {
                // Keep the relative path of the source.
                var separator = "bif" + Path.DirectorySeparatorChar;
                // Expects a "bif" folder segment in the source path and keeps what follows its
                // first occurrence; with no such segment, index 1 throws.
                var relPath = sourceHashFile.Directory.FullName.Split(new[] { separator }, StringSplitOptions.None)[1];
                // For example, source folder /p/bif/renders/a gives relPath renders/a and a target
                // of the bif directory plus renders/a. If "bif" plus a separator occurs again in
                // the path, only the text before that second occurrence is kept.
                targetDir = Path.Combine(currentBifDirectory, relPath);
            }

            // Runs on every call, before the path goes to the copy step.
            StorageEngine.MandateDirectoryExists(targetDir);
            return Path.Combine(targetDir, expectedFileName);
        }
    }
}
