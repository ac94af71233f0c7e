/*
 * Deletes cached render output from disk: per-project job folders under each user folder in the
 * storage base path, plus job folders in the public output path. Callers either name jobs to
 * delete (inclusive), name jobs to keep (exclusive) or remove one user/project/job directly. A
 * timer started by Start calls Poll every 90 minutes, and Poll can also be called by hand. Poll
 * takes a machine-wide named mutex and runs CheckCache, which keeps uploading, queued, scheduled
 * and recent jobs and deletes the rest. Every deletion path ends in ExecuteCacheCommand or
 * RemoveSingleJob, then DeleteDirTree and SafeDeleteDirectory; the job lists and the busy flag are
 * static and shared by all instances.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ConstrainedExecution;
using System.Threading;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.General;
using MindTouch.Tasking;
using MindTouch.Dream;

namespace Daldarix.Cloud.Common.Server
{
	public class RenderCacheCleaner
	{
		private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		private const string mutex_id = @"Global\{665DA0C0-EA8C-43CD-B410-B47EF98B802D}";
		/// <summary>
		/// Per-job action: receives one job directory and the list of job names to compare its name
		/// against.
		/// </summary>
		private delegate void CacheFunc(DirectoryInfo di, List<string> jobList);
		/// <summary>
		/// 6,000,000 ms is 100 minutes; only Poll(true) checks it.
		/// </summary>
		private const int DISK_MONITOR_INTERVAL = 6000000;
		private const int DISK_MONITOR_INTERVAL_MINUTES = 90;
		private const string SCHEDULER_STATE_FILE_NAME = "processorscheduler";
		private const string QUEUE_STATE_FILE_NAME = "queue";

		/// <summary>
		/// Percentage of free disk below which CheckCache drops the expiry to zero days.
		/// </summary>
		private double DISKREMAINING_PERCENTAGE_THRESHOLD = 70.0f;
		private double _daysBeforeExpire = 90;
		/// <summary>
		/// Time since construction or since the last completed CheckCache.
		/// </summary>
		private Stopwatch diskMonitorTimer = new Stopwatch();
		private TaskTimer currentTaskTimer;
		private bool running;

		/// <summary>
		/// Static, so a timer sweep in any instance makes AddToPurgeList in every instance leave
		/// entries queued.
		/// </summary>
		private static bool busy = false;

		private static ConcurrentDictionary<string, string> jobPurgeList = null;
		private static ConcurrentDictionary<string, string> jobPurgeExclusionList = null;
		private static List<Guid> inclusionList = null;
		private static List<Guid> exclusionList = null;
		private static object fileSync = new object();

		private static ConcurrentDictionary<System.Guid, byte> uploadingJobs;

		/// <summary>
		/// The static collections are created by the first instance only, and later instances share
		/// them.
		/// </summary>
		public RenderCacheCleaner()
		{
			diskMonitorTimer.Start();

			if (jobPurgeList == null)
				jobPurgeList = new ConcurrentDictionary<string, string>();

			if (jobPurgeExclusionList == null)
				jobPurgeExclusionList = new ConcurrentDictionary<string, string>();

			if (inclusionList == null)
				inclusionList = new List<Guid>();

			if (exclusionList == null)
				exclusionList = new List<Guid>();

			if (uploadingJobs == null)
				uploadingJobs = new ConcurrentDictionary<Guid, byte>();
		}

		public void ClearUserProjectJob(string user, string project, string job)
		{
			RemoveSingleJob(user, project, job);
		}

		public void ClearJob(Guid jobId)
		{
			// The id is held in the shared inclusionList only for the duration of this call.
			lock (inclusionList)
			{
				inclusionList.Add(jobId);
				try
				{
					// Process turns the Guid into its lowercase hyphenated string, so the folder
					// name must have exactly that form to match.
					Process(inclusionList, ClearJobsIncluding);
				}
				finally
				{
					inclusionList.Remove(jobId);
				}
			}
		}

		public void ClearJobsInclusive(IList<Guid> jobs)
		{
			Process(jobs, ClearJobsIncluding);
		}

		public void ClearJobsExclusive(IList<Guid> jobs)
		{
			Process(jobs, ClearJobsExcluding);
		}

		/// <summary>
		/// Entries are purged by PurgeJob, then removed; while busy they stay queued until a
		/// later call that finds busy false.
		/// </summary>
		public void AddToPurgeList(Dictionary<string, string> projectJobList)
		{
			// Keys are project names, so a second job for a project that is already queued is
			// ignored by TryAdd.
			foreach (var item in projectJobList)
				jobPurgeList.TryAdd(item.Key, item.Value);

			List<string> removalList = new List<string>();
			if (!busy)
			{
				foreach (var item in jobPurgeList)
				{
					removalList.Add(item.Key);
					// PurgeJob parses the value as a Guid, so a malformed job id throws here and
					// the later removal loop does not run.
					PurgeJob(item.Key, item.Value);
				}
				foreach (var removal in removalList)
				{
					string value;
					jobPurgeList.TryRemove(removal, out value);
				}
			}
		}

		public void AddToPurgeExclusionList(Dictionary<string, string> projectJobList)
		{
			foreach (var item in projectJobList)
				jobPurgeExclusionList.TryAdd(item.Key, item.Value);

			List<string> removalList = new List<string>();
			if (!busy)
			{
				foreach (var item in jobPurgeList)
				{
					removalList.Add(item.Key);
					PurgeJob(item.Key, item.Value);
				}
				foreach (var removal in removalList)
				{
					string value;
					jobPurgeList.TryRemove(removal, out value);
				}
			}
		}

		public void Stop()
		{
			// Waits for a running sweep to finish, so the timer is not cancelled while it is
			// deleting.
			while (busy)
			{
				Thread.Sleep(100);
			}
			// Cleared before the cancel so that the finally block of a sweep that starts now does
			// not reschedule the timer.
			running = false;
			if (currentTaskTimer != null)
			{
				currentTaskTimer.Cancel();
			}
		}

		public void Start()
		{
			if (!running)
			{
				running = true;
				// The first sweep runs 90 minutes after Start, not at once.
				currentTaskTimer = TaskTimerFactory.Current.New(TimeSpan.FromMinutes(90), RunCleanerThread, null, TaskEnv.None);
			}
		}

		private void Process(IList<Guid> jobs, CacheFunc func)
		{
			// If another Process call holds fileSync for more than a second, this call returns
			// without deleting anything and without logging.
			if (Monitor.TryEnter(fileSync, 1000))
			{
				try
				{
					foreach (var userFolder in GetAllUserFolders())
					{
						// The Guid strings are rebuilt for every user folder.
						ExecuteCacheCommand(userFolder, jobs.Select(j => j.ToString()).ToList(), func);
					}
				}
				finally
				{
					Monitor.Exit(fileSync);
				}
			}
		}

		private List<string> GetAllUserFolders()
		{
			DirectoryInfo diProjectBase = new DirectoryInfo(StorageEngine.BasePath);
			// The admin folder is left out, so its contents are never swept.
			return diProjectBase.GetDirectories().Where(d => d.FullName != StorageEngine.GetAdminPath()).Select(d => d.FullName).ToList();
		}

		private void RunCleanerThread(TaskTimer timer)
		{
			currentTaskTimer = timer;
			busy = true;
			try
			{
				Poll();
			}
			finally
			{
				// Rescheduled after Poll returns or throws, unless stopped, so sweeps are spaced
				// from the end of one run to the start of the next.
				if (running)
				{
					timer.Change(TimeSpan.FromMinutes(DISK_MONITOR_INTERVAL_MINUTES), TaskEnv.None);
				}
				busy = false;
			}
		}

		private void PurgeJob(string projectName, string jobId)
		{
			Logger.InfoFormat("Purging project {0}, job {1}", projectName, jobId);
			Process(new[] { new Guid(jobId) }, ClearJobsIncluding);
		}

		public void Poll(bool manualTimer = false)
		{
			if (manualTimer)
			{
				// Manual polls are skipped until 100 minutes have passed since the last completed
				// sweep.
				if (diskMonitorTimer.Elapsed.TotalMilliseconds <= DISK_MONITOR_INTERVAL)
				{
					return;
				}
			}

			using (Mutex mutex = new Mutex(false, mutex_id))
			{
				try
				{
					// A false result returns before the inner try, so ReleaseMutex is only called
					// on a mutex this thread owns.
					if (!mutex.WaitOne(TimeSpan.FromSeconds(1), false))
					{
						Logger.Info("Mutex is already held. Will not proceed with RenderCacheCleaner");
						return;
					}
				}
				catch (AbandonedMutexException)
				{
					// WaitOne still grants ownership when it throws this exception, so the sweep
					// goes on and the mutex is released below.
					Logger.Info("Mutex was abandoned. Did Queue crash?");
				}
				try
				{
					CheckCache();
				}
				finally
				{
					mutex.ReleaseMutex();
				}
			}
		}

		private void CheckCache()
		{
			int configuredThresholdPercentage = Properties.Settings.Default.DeleteFilesIfLessThanXPercentOfDiskSpaceAvailable;
			int configuredExpiry = Properties.Settings.Default.DeleteFilesOlderThanXDays;

			// Settings are clamped, so a threshold of 150 becomes 100 and an expiry of 400 days
			// becomes 365.
			DISKREMAINING_PERCENTAGE_THRESHOLD = Math.Min(Math.Max(configuredThresholdPercentage, 0), 100);
			_daysBeforeExpire = Math.Min(Math.Max(configuredExpiry, 0), 365);

			DriveInfo userDrive = new DriveInfo(Path.GetPathRoot(StorageEngine.GetPublicOutputPath()));
			long freeSpaceAvailable = userDrive.AvailableFreeSpace;
			long totalSpace = userDrive.TotalSize;
			// For example, 50 GB free of 200 GB gives 25 percent; with a threshold of 70 the
			// expiry becomes 0 days.
			double percentageFree = ((double)freeSpaceAvailable / (double)totalSpace) * 100;

			DirectoryInfo diProjectBase = new DirectoryInfo(StorageEngine.BasePath);
			IEnumerable<string> pathToUserProjects = diProjectBase.GetDirectories().Where(d => d.FullName != StorageEngine.GetAdminPath()).Select(d => d.FullName);

			// Never set to true, so the age check runs for every user folder.
			bool checkForYoungerJobs = false;
			if (percentageFree < DISKREMAINING_PERCENTAGE_THRESHOLD)
			{
				Logger.InfoFormat("Disk percentage remaining {0} is less than threshold of {1}. Clearing jobs...", percentageFree, DISKREMAINING_PERCENTAGE_THRESHOLD);
				_daysBeforeExpire = 0;
			}

			// Declared outside the loop, so the names kept for earlier user folders also protect
			// jobs in later ones.
			List<string> exclusions = new List<string>();
			exclusions.AddRange(uploadingJobs.Keys.Select(k => k.ToString()));
			foreach (var userProjfolder in pathToUserProjects)
			{
				exclusions.AddRange(GetUnfinishedJobs(userProjfolder));
				if (!checkForYoungerJobs)
				{
					exclusions.AddRange(CheckForYoungFiles(userProjfolder));
				}
				ExecuteCacheCommand(userProjfolder, exclusions, ClearJobsExcluding);
			}

			diskMonitorTimer.Restart();
		}

		private List<string> CheckForYoungFiles(string pathToUserProjects)
		{
			List<string> exclusions = new List<string>();
			DirectoryInfo diJobOutput = new DirectoryInfo(StorageEngine.GetPublicOutputPath());
			if (diJobOutput.Exists)
			{
				foreach (DirectoryInfo diJob in diJobOutput.GetDirectories())
				{
					Logger.InfoFormat("Checking job for age: {0}", diJob.Name);
					// With an expiry of 90 days, a folder written 30 days ago is kept and one
					// written 120 days ago is not. With 0 days, only a write time after now keeps
					// it.
					if (diJob.LastWriteTime > DateTime.Now.AddDays(-_daysBeforeExpire))
					{
						Logger.InfoFormat("Job {0} younger than expiry. Keeping.", diJob.Name);
						exclusions.Add(diJob.Name);
					}
					else
					{
						Logger.InfoFormat("Job {0} edxpired. Will be deleted...", diJob.Name);
					}

				}
			}

			return exclusions;
		}

		/// <summary>
		/// The state file paths do not depend on the user folder, so the same queue and scheduler
		/// files are read for each user.
		/// </summary>
		private List<string> GetUnfinishedJobs(string pathToUserProjects)
		{
			List<string> exclusions = new List<string>();
			DirectoryInfo diUserProjects = new DirectoryInfo(pathToUserProjects);
			if (diUserProjects.Exists)
			{
				string userName = diUserProjects.Name;

				string queueStateFileName = StorageEngine.GetFullyQualifiedStateFileName(QUEUE_STATE_FILE_NAME);
				string processorSchedulerStateFileName = StorageEngine.GetFullyQualifiedStateFileName(SCHEDULER_STATE_FILE_NAME);
				if (File.Exists(queueStateFileName))
				{
					try
					{
						// Lines shorter than 36 characters, the length of a hyphenated Guid
						// string, are dropped; read errors abort the sweep.
						exclusions.AddRange(File.ReadAllLines(queueStateFileName).Where(l => !(string.IsNullOrEmpty(l) || l.Length < 36)));
					}
					catch
					{
						throw;
					}
				}
				if (File.Exists(processorSchedulerStateFileName))
				{
					try
					{
						// Each whole line must equal a job folder name, so a line with extra text
						// protects nothing.
						exclusions.AddRange(File.ReadAllLines(processorSchedulerStateFileName).Where(l => !(string.IsNullOrEmpty(l) || l.Length < 36)));
					}
					catch
					{
						throw;
					}
				}
			}

			return exclusions;
		}

		private void ClearJobsExcluding(DirectoryInfo diJob, List<string> exclusions)
		{
			// List.Contains compares by ordinal equality, so a job name that differs only in case
			// is not protected.
			if (!exclusions.Contains(diJob.Name))
			{
				Logger.InfoFormat("OK for deletion job {0}", diJob.Name);
				DeleteDirTree(diJob);
				SafeDeleteDirectory(diJob);
			}
			else
			{
				Logger.InfoFormat("In exclusion list job {0}", diJob.Name);
			}
		}

		private void ClearJobsIncluding(DirectoryInfo diJob, List<string> inclusions)
		{
			if (inclusions.Contains(diJob.Name))
			{
				Logger.InfoFormat("OK for deletion job {0}", diJob.Name);
				DeleteDirTree(diJob);
				SafeDeleteDirectory(diJob);
			}
			else
			{
				Logger.InfoFormat("Not in deletion list job {0}", diJob.Name);
			}
		}

		/// <summary>
		/// Folders that SafeDeleteDirectory fails to delete still exist, so the empty checks below
		/// do not remove their parent folders.
		/// </summary>
		private void ExecuteCacheCommand(string pathToUserProjects, List<string> jobList, CacheFunc func)
		{
			DirectoryInfo diUserProjects = new DirectoryInfo(pathToUserProjects);
			if (diUserProjects.Exists)
			{
				string userName = diUserProjects.Name;
				foreach (var diProject in diUserProjects.GetDirectories())
				{
					Logger.InfoFormat("Checking project for deletion: {0}", diProject.Name);
					DirectoryInfo diJobBase = new DirectoryInfo(StorageEngine.GetBaseJobsPath(userName, diProject.Name));
					bool removeBif = false;
					if (diJobBase.Exists)
					{
						foreach (var diJob in diJobBase.GetDirectories())
						{
							Logger.InfoFormat("Checking job for action: {0}", diJob.Name);
							func(diJob, jobList);
						}
						if (diJobBase.GetDirectories().Count() == 0)
						{
							Logger.InfoFormat("No more jobs in {0}. Deleting folder", diJobBase.FullName);
							removeBif = true;
							SafeDeleteDirectory(diJobBase);
						}
					}
					else
					{
						// A project with no jobs folder is treated as empty, and its bif folder
						// and the project folder itself are deleted.
						removeBif = true;
					}
					if (removeBif)
					{
						DirectoryInfo diBifProject = new DirectoryInfo(StorageEngine.GetProjectBifPath(userName, diProject.Name));
						if (diBifProject.Exists)
						{
							Logger.InfoFormat("Deleting bif folder {0}.", diBifProject.FullName);
							DeleteDirTree(diBifProject);
							SafeDeleteDirectory(diBifProject);
						}
						Logger.InfoFormat("Deleting project folder {0}.", diProject.FullName);
						SafeDeleteDirectory(diProject);
					}
				}
			}

			// The public output folder does not depend on the user, so it is swept again for each
			// user folder.
			DirectoryInfo diJobOutput = new DirectoryInfo(StorageEngine.GetPublicOutputPath());
			if (diJobOutput.Exists)
			{
				foreach (DirectoryInfo diJob in diJobOutput.GetDirectories())
				{
					Logger.InfoFormat("Checking job for deletion: {0}", diJob.Name);
					func(diJob, jobList);
				}
				if (diJobOutput.GetDirectories().Count() == 0)
				{
					Logger.InfoFormat("Nothing left in folder {0}. Removing...", diJobOutput.Name);
					SafeDeleteDirectory(diJobOutput);
				}
			}
		}

		private void RemoveSingleJob(string userName, string projectName, string job)
		{
			// Throws FormatException on a malformed id before anything is deleted.
			var guid = new Guid(job);
			DirectoryInfo diProject = new DirectoryInfo(StorageEngine.GetHashedProjectPath(userName, projectName));	// file cache server side
			if (diProject.Exists)
			{
				Logger.InfoFormat("Checking project for deletion: {0}", diProject.Name);
				DirectoryInfo diJobBase = new DirectoryInfo(StorageEngine.GetBaseJobsPath(userName, diProject.Name));
				bool removeBif = false;
				if (diJobBase.Exists)
				{
					DirectoryInfo diJob = new DirectoryInfo(StorageEngine.GetHashedJobPath(userName, projectName, guid)); // file cache
					if (diJob.Exists)
					{
						Logger.InfoFormat("Removing username {0}, project {1}, job {2}", userName, projectName, diJob.Name);
						DeleteDirTree(diJob);
						SafeDeleteDirectory(diJob);
					}
					// Unlike ExecuteCacheCommand, a missing jobs folder does not remove the
					// project here; only a jobs folder that is empty after the deletion does.
					if (diJobBase.GetDirectories().Count() == 0)
					{
						Logger.InfoFormat("No more jobs in {0}. Deleting folder", diJobBase.FullName);
						removeBif = true;
						SafeDeleteDirectory(diJobBase);
					}
				}
				if (removeBif)
				{
					DirectoryInfo diBifProject = new DirectoryInfo(StorageEngine.GetProjectBifPath(userName, diProject.Name));	// file cache server side
					if (diBifProject.Exists)
					{
						Logger.InfoFormat("Deleting bif folder {0}.", diBifProject.FullName);
						DeleteDirTree(diBifProject);
						SafeDeleteDirectory(diBifProject);
					}
					Logger.InfoFormat("Deleting project folder {0}.", diProject.FullName);
					SafeDeleteDirectory(diProject);
				}
			}

			DirectoryInfo diJobOutput = new DirectoryInfo(StorageEngine.GetPublicJobOutputPath(guid));
			if (diJobOutput.Exists)
			{
				DeleteDirTree(diJobOutput);
				SafeDeleteDirectory(diJobOutput);
			}

			// The shared output folder is removed as soon as this was its last job.
			if (Directory.Exists(StorageEngine.GetPublicOutputPath()))
			{
				DirectoryInfo diOutput = new DirectoryInfo(StorageEngine.GetPublicOutputPath());
				if (!diOutput.GetDirectories().Any())
				{
					Logger.InfoFormat("Nothing left in folder {0}. Removing...", diOutput.Name);
					SafeDeleteDirectory(diOutput);
				}
			}
		}
		private void SafeDeleteFile(FileSystemInfo fsi)
		{
			if (!fsi.Exists) return;
			var extendedPath = fsi.FullName.ExtendPathIfNeeded();
			// A false return is logged and deletion goes on with the next entry.
			if (!NativeMethods.DeleteFile(fsi.FullName.ExtendPathIfNeeded()))
				Logger.InfoFormat("Failed to delete file: {0}", extendedPath);
		}

		private void SafeDeleteDirectory(DirectoryInfo di)
		{
			if (di.Exists)
			{
				try
				{
					// Exceptions are logged and swallowed, so one locked folder does not stop the
					// sweep.
					LongDirectory.Delete(di.FullName);
				}
				catch (Exception ex)
				{
					Logger.InfoFormat("Exception thrown when deleting directorys: {0}, {1}", di.FullName, ex.ToString());
				}
			}
		}

		private void DeleteDirTree(DirectoryInfo di)
		{
			// Paths over the maximum length are extended before enumeration.
			var newDir = LongFile.ExceedsMaxPath(di.FullName) ? new DirectoryInfo(LongFile.ExtendPath(di.FullName)) : di;
			if (newDir.Exists)
			{
				// Files are deleted first, then each subfolder is emptied by recursion and
				// removed. The caller deletes the top folder itself.
				foreach (FileSystemInfo fsi in newDir.GetFileSystemInfos())
				{
					if (fsi.Attributes != FileAttributes.Directory)
					{
						Logger.InfoFormat("Deleting file {0}", fsi.Name);
						SafeDeleteFile(fsi);
					}
				}
				foreach (DirectoryInfo subDir in newDir.GetDirectories())
				{
					Logger.InfoFormat("Deleting directory {0}", subDir.Name);
					DeleteDirTree(subDir);
					SafeDeleteDirectory(subDir);
				}
			}
		}

		public void LockUploadingJob(Guid guid)
		{
			Logger.Debug("Locking job which is currently uploading: " + guid);
			// The indexer overwrites, so locking the same job twice is harmless. CheckCache
			// excludes these ids until UnlockUploadingJob is called.
			uploadingJobs[guid] = 1;
		}

		public void UnlockUploadingJob(Guid guid)
		{
			byte value;
			// TryRemove ignores an id that was never locked.
			uploadingJobs.TryRemove(guid, out value);
			Logger.Debug("Unlocked uploading job: " + guid);
		}
	}
}
