/*
 * Tests the cloud queue pieces: upload manifests of a project folder, the XML wire forms of jobs
 * and statuses, workflow step order, HTTP routes served by an in-process service host, job storage
 * on disk, and the render cache cleaner. ProjectFolder makes a fresh temporary project on each
 * call. QueueStorage redirects the storage base path once per process, so each storage and cache
 * test touches QueueStorage.BasePath first. The route service keeps jobs and received purge lists
 * in static dictionaries, which the proxy tests fill before a request and read after it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Xml.Linq;
using Daldarix.Cloud.Common;
using Daldarix.Cloud.Common.Interfaces;
using Daldarix.Cloud.Common.Server;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.System;
using MindTouch.Dream;
using MindTouch.Tasking;
using MindTouch.Xml;
using Xunit;

namespace Daldarix.Tests.Cloud
{
	/// <summary>
	/// A project folder as the application uploads it: the project file on top, assets below Assets.
	/// </summary>
	internal static class ProjectFolder
	{
		/// <summary>
		/// Known contents, so expected hashes and stored files can be checked byte for byte.
		/// </summary>
		internal static readonly byte[] ProjectBytes = { 1, 2, 3, 4 };
		internal static readonly byte[] TextureBytes = { 9, 8, 7 };
		internal static readonly string TexturePath = Path.Combine("Assets", "textures", "wood.png");

		internal static string Create()
		{
			// A new GUID folder per call keeps the tests' projects apart, and the last folder is
			// named House to match the project file inside it.
			string root = Path.Combine(Path.GetTempPath(), "DaldarixCloudTests", Guid.NewGuid().ToString("N"), "House");
			Directory.CreateDirectory(Path.Combine(root, "Assets", "textures"));
			File.WriteAllBytes(Path.Combine(root, "House.bif"), ProjectBytes);
			File.WriteAllBytes(Path.Combine(root, TexturePath), TextureBytes);
			return root;
		}

		internal static string Md5(byte[] bytes)
		{
			using (MD5 md5 = MD5.Create())
			{
				return Convert.ToBase64String(md5.ComputeHash(bytes));
			}
		}
	}

	/// <summary>
	/// Points the queue server's StorageEngineBasePath setting at a temporary folder before
	/// StorageEngine first reads it; the setting is read once per process.
	/// </summary>
	internal static class QueueStorage
	{
		/// <summary>
		/// Static initialization runs Configure once, when BasePath is first touched; tests read it
		/// before using StorageEngine so the redirected path is the one read.
		/// </summary>
		internal static readonly string BasePath = Configure();

		private static string Configure()
		{
			string basePath = Path.Combine(Path.GetTempPath(), "DaldarixQueueStorage", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(basePath);
			// The queue server program's own configuration, which the tests' build lays beside 020.
			string configFile = Path.Combine(Path.GetDirectoryName(typeof(ProductSettingsExtensions).Assembly.Location), "VelroRo.Queue.Server.exe.config");
			XDocument config = XDocument.Load(configFile);
			// Single throws unless exactly one setting has that name, so a missing or duplicate
			// entry fails here; the change is written back to the file.
			config.Descendants("setting").Single(s => (string)s.Attribute("name") == "StorageEngineBasePath").Element("value").Value = basePath;
			config.Save(configFile);
			// A matching admin path confirms that StorageEngine now resolves paths under the new
			// base.
			Assert.Equal(Path.Combine(basePath, "admin"), StorageEngine.GetAdminPath());
			return basePath;
		}
	}

	/// <summary>
	/// The server side of some queue routes, on the authenticated service base of the product.
	/// </summary>
	public class QueueRoutesService : AuthenticatedDreamService
	{
		/// <summary>
		/// Static so the test thread and the service host share them.
		/// </summary>
		internal static readonly Dictionary<Guid, JobInfo> Jobs = new Dictionary<Guid, JobInfo>();
		internal static readonly Dictionary<string, Dictionary<string, string>> PurgeLists = new Dictionary<string, Dictionary<string, string>>();

		[DreamFeature("PUT:JobPurgeList", "Sends list of jobs to purge from cache.")]
		internal IEnumerator<IYield> SetJobPurgeList(DreamContext context, DreamMessage request, Result<DreamMessage> response)
		{
			return ReadPurgeList("JobPurgeList", request, response);
		}

		[DreamFeature("PUT:JobPurgeExclusionList", "Sends list of jobs to exclude from general purge from cache.")]
		internal IEnumerator<IYield> JobPurgeExclusionList(DreamContext context, DreamMessage request, Result<DreamMessage> response)
		{
			return ReadPurgeList("JobPurgeExclusionList", request, response);
		}

		/// <summary>
		/// As an iterator, the body runs only when the host advances it. It stores the unwrapped
		/// project-to-job pairs, replacing any earlier list for that route, then answers OK.
		/// </summary>
		private static IEnumerator<IYield> ReadPurgeList(string route, DreamMessage request, Result<DreamMessage> response)
		{
			Dictionary<string, string> projectJobs;
			QueueEngineDreamParser.UnwrapProjectJobList(request.ToDocument(), out projectJobs);
			PurgeLists[route] = projectJobs;
			response.Return(DreamMessage.Ok());
			yield break;
		}

		[DreamFeature("POST:JobInfo", "Get job info")]
		internal IEnumerator<IYield> GetJobInfo(DreamContext context, DreamMessage request, Result<DreamMessage> response)
		{
			Guid jobId;
			QueueEngineDreamParser.UnwrapJobId(request.ToDocument(), out jobId);
			// The job must already be in Jobs, since an unknown ID makes the lookup throw.
			response.Return(DreamMessage.Ok(QueueEngineDreamParser.WrapJobInfo(Jobs[jobId])));
			yield break;
		}

		[DreamFeature("GET:PublicMonitor", "Public monitor")]
		public IEnumerator<IYield> PublicMonitor(DreamContext context, DreamMessage request, Result<DreamMessage> response)
		{
			response.Return(DreamMessage.Ok(new XDoc("info").Start("description").Value("It works").End()));
			yield break;
		}
	}

	public class UploadManifestTests
	{
		[Fact]
		public void ManifestHoldsTheMd5OfTheProjectFileAndOfEachAsset()
		{
			string project = ProjectFolder.Create();

			XDoc manifest = UploadEngine.GenerateManifest(project);

			// Two files: the project file and the one texture. Hashes are keyed by path relative
			// to the project folder, with the platform separator.
			Assert.Equal("2", manifest["file-count"].AsInnerText);
			Dictionary<string, string> hashes = manifest["file-hashes/file-hash"].ToDictionary(h => h["@file-name"].AsText, h => h.AsInnerText);
			Assert.Equal(ProjectFolder.Md5(ProjectFolder.ProjectBytes), hashes["House.bif"]);
			Assert.Equal(ProjectFolder.Md5(ProjectFolder.TextureBytes), hashes[ProjectFolder.TexturePath]);
		}

		[Fact]
		public void ManifestOfARelativeFolderNamesTheFilesFromTheFolder()
		{
			string project = ProjectFolder.Create();
			// The trailing separator makes the base a folder. MakeRelativeUri percent-escapes
			// characters such as spaces and uses forward slashes, so the result is unescaped and
			// the slashes replaced.
			Uri here = new Uri(Environment.CurrentDirectory + Path.DirectorySeparatorChar);
			string relative = Uri.UnescapeDataString(here.MakeRelativeUri(new Uri(project)).ToString()).Replace('/', Path.DirectorySeparatorChar);

			XDoc manifest = UploadEngine.GenerateManifest(relative);

			Dictionary<string, string> hashes = manifest["file-hashes/file-hash"].ToDictionary(h => h["@file-name"].AsText, h => h.AsInnerText);
			Assert.Equal(new[] { "House.bif", ProjectFolder.TexturePath }.OrderBy(n => n), hashes.Keys.OrderBy(n => n));
		}

		[Fact]
		public void FolderWithoutAssetsGivesNoManifest()
		{
			string project = ProjectFolder.Create();
			Directory.Delete(Path.Combine(project, "Assets"), true);

			Assert.Null(UploadEngine.GenerateManifest(project));
		}
	}

	public class WireFormatTests
	{
		[Fact]
		public void JobInfoGoesToXmlAndBack()
		{
			var device = new RenderDeviceConfiguration
			{
				IsCpuEnabled = false,
				CpuLoad = 0.5f,
				GpuDevices = new List<IGpuDevice> { new GpuDevice { Id = 3, Name = "Card", MemorySize = 8L << 30 } }
			};
			// Built at the CopyToJobFolder step, yet the assertion below expects Rendering after
			// the round trip.
			var job = new JobInfo("alice", "House", Guid.NewGuid(), null, device, WorkFlowStep.CopyToJobFolder)
			{
				JobStatus = JobStatus.Rendering,
				IsPausedForEditing = true,
				OutputFolder = "renders",
				OriginalSubmissionDate = new DateTime(2026, 3, 4, 5, 6, 7, DateTimeKind.Utc),
				CurrentJobAttemptNumber = 2
			};
			job.ProcessorStatus.Progress = 40;
			job.ProcessorStatus.ElapsedTime = TimeSpan.FromMinutes(3);
			job.ProcessorStatus.CurrentResolution = new Int2(640, 480);
			job.AddProcessorMetrics(new ProcessorMetrics(typeof(WireFormatTests)) { EndTime = DateTime.Now, ExitStatus = ProcessorExitStatus.Success });

			// Through its text, as it travels.
			XDoc received = DreamMessage.Ok(QueueEngineDreamParser.WrapJobInfo(job)).ToDocument();
			JobInfo back;

			// Only the fields asserted below are compared; OutputFolder, CpuLoad and the metrics
			// are sent but not checked.
			Assert.True(QueueEngineDreamParser.UnwrapJobInfo(received, out back));
			Assert.Equal(job.JobId, back.JobId);
			Assert.Equal("alice", back.UserName);
			Assert.Equal("House", back.ProjectName);
			Assert.Equal(JobStatus.Rendering, back.JobStatus);
			Assert.True(back.IsPausedForEditing);
			Assert.Equal(job.OriginalSubmissionDate, back.OriginalSubmissionDate);
			Assert.Equal(2, back.CurrentJobAttemptNumber);
			Assert.Equal(WorkFlowStep.Rendering, back.CurrentStep);
			Assert.Equal(40, back.ProcessorStatus.Progress);
			Assert.Equal(TimeSpan.FromMinutes(3), back.ProcessorStatus.ElapsedTime);
			Assert.Equal(new Int2(640, 480), back.ProcessorStatus.CurrentResolution);
			Assert.False(back.DeviceConfiguration.IsCpuEnabled);
			Assert.Equal("Card", back.DeviceConfiguration.GpuDevices.Single().Name);
		}

		[Fact]
		public void PositionStatusAndElapsedTimeGoToXmlAndBack()
		{
			var position = new JobPosition { JobId = Guid.NewGuid(), ThisJobsPosition = 2, TotalJobsWaitingForThisStep = 5, WorkflowStep = WorkFlowStep.Outputting };
			JobPosition positionBack;
			JobStatusContainer statusBack;
			TimeSpan elapsed, remaining;

			// Each Wrap feeds its Unwrap directly, with no trip through message text, unlike the
			// job-info test.
			Assert.True(QueueEngineDreamParser.UnwrapJobPosition(QueueEngineDreamParser.WrapJobPosition(position), out positionBack));
			Assert.True(QueueEngineDreamParser.UnwrapStatus(QueueEngineDreamParser.WrapStatus(new JobStatusContainer { JobStatus = JobStatus.Paused, AdditionalStatus = "editing" }), out statusBack));
			Assert.True(QueueEngineDreamParser.UnwrapElapsedTime(QueueEngineDreamParser.WrapElapsedTime(TimeSpan.FromSeconds(90), TimeSpan.FromHours(2)), out elapsed, out remaining));

			Assert.Equal(position.JobId, positionBack.JobId);
			Assert.Equal(2, positionBack.ThisJobsPosition);
			Assert.Equal(5, positionBack.TotalJobsWaitingForThisStep);
			Assert.Equal(WorkFlowStep.Outputting, positionBack.WorkflowStep);
			Assert.Equal(JobStatus.Paused, statusBack.JobStatus);
			Assert.Equal("editing", statusBack.AdditionalStatus);
			Assert.Equal(TimeSpan.FromSeconds(90), elapsed);
			Assert.Equal(TimeSpan.FromHours(2), remaining);
		}

		[Fact]
		public void UnknownStatusReadsAsNotFound()
		{
			// No JobStatus value is named Exploded, so UnwrapStatus reports failure and leaves the
			// status at NotFound.
			XDoc doc = new XDoc("status").Start("jobStatus").Value("Exploded").End();
			JobStatusContainer status;

			Assert.False(QueueEngineDreamParser.UnwrapStatus(doc, out status));
			Assert.Equal(JobStatus.NotFound, status.JobStatus);
		}

		[Fact]
		public void FormBodyIsReadAsDecodedNamesAndValues()
		{
			// Form encoding: + and %20 both decode to a space, and %2C to a comma, in names as
			// well as values.
			var parser = new HttpUtils.HttpContentParser(new MemoryStream(System.Text.Encoding.UTF8.GetBytes("job+name=Red%20House&size=2%2C5")));

			Assert.True(parser.Success);
			Assert.Equal("Red House", parser.Parameters["job name"]);
			Assert.Equal("2,5", parser.Parameters["size"]);
		}
	}

	public class WorkflowTests
	{
		/// <summary>
		/// Reads, records and completes the current step until NoMoreSteps. current is called twice
		/// per pass, so it must not change between the calls, and a workflow that never reaches
		/// NoMoreSteps loops for ever.
		/// </summary>
		private static List<WorkFlowStep> Steps(Func<WorkFlowStep> current, Action completed)
		{
			var steps = new List<WorkFlowStep>();
			while (current() != WorkFlowStep.NoMoreSteps)
			{
				steps.Add(current());
				completed();
			}
			return steps;
		}

		[Fact]
		public void QueueJobRunsItsStepsInOrder()
		{
			var job = new JobInfo("alice", "House", Guid.NewGuid(), null, null);

			List<WorkFlowStep> steps = Steps(() => job.CurrentStep, job.CurrentStepCompleted);

			// Four steps, and after the last one the job reports Outputting as the last completed.
			Assert.Equal(new List<WorkFlowStep> { WorkFlowStep.Initialize, WorkFlowStep.CopyToJobFolder, WorkFlowStep.Rendering, WorkFlowStep.Outputting }, steps);
			Assert.Equal(WorkFlowStep.Outputting, job.LastStepCompleted);
		}

		[Fact]
		public void CloudJobCarriesItsFilesToAndFromTheRenderNode()
		{
			IWorkflowManager workflow = new CloudWorkflowManager(new JobInfo());

			List<WorkFlowStep> steps = Steps(() => workflow.CurrentStep, () => workflow.CurrentStepCompleted());

			// The cloud flow adds a transfer to the render node before rendering and one back
			// before output, five steps in all.
			Assert.Equal(new List<WorkFlowStep> { WorkFlowStep.Initialize, WorkFlowStep.SchlepToRenderNode, WorkFlowStep.Rendering, WorkFlowStep.SchlepFromRenderNode, WorkFlowStep.Outputting }, steps);
		}
	}

	public class QueueProxyTests : IDisposable
	{
		private readonly DreamHost host;
		private readonly string serviceUrl;

		/// <summary>
		/// xUnit creates a new instance for each test, so each test starts and disposes its own
		/// host.
		/// </summary>
		public QueueProxyTests()
		{
			// Binding to port 0 lets the system choose a free port; the probe is stopped at once
			// so the service host can take that port.
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			serviceUrl = "http://127.0.0.1:" + port;
			host = new DreamHost(serviceUrl);
			// Mounted under Queue, the path segment that the proxy requests address.
			host.Start("Queue", new QueueRoutesService(), null);
		}

		public void Dispose()
		{
			host.Dispose();
		}

		[Fact]
		public void JobInfoComesBackOverHttp()
		{
			var job = new JobInfo("alice", "House", Guid.NewGuid(), null, new RenderDeviceConfiguration()) { JobStatus = JobStatus.Pending };
			QueueRoutesService.Jobs[job.JobId] = job;
			DreamStatus status;

			JobInfo received = QueueServiceProxy.TryGetJobInfo(serviceUrl, job.JobId, out status);

			Assert.Equal(DreamStatus.Ok, status);
			Assert.Equal(job.JobId, received.JobId);
			Assert.Equal(JobStatus.Pending, received.JobStatus);
			Assert.True(QueueServiceProxy.GetPublicMonitor(serviceUrl));
		}

		[Fact]
		public void InternalRouteRefusesARequestWithoutUser()
		{
			// The authorized plug carries no user, and the internal JobInfo route answers
			// Forbidden.
			DreamMessage response = AuthorizedServiceProxy.GetAuthorizedPlug(serviceUrl)
				.At("Queue")
				.At("JobInfo")
				.Post(QueueEngineDreamParser.WrapJobId(Guid.NewGuid()), new Result<DreamMessage>())
				.Wait();

			Assert.Equal(DreamStatus.Forbidden, response.Status);
		}

		[Fact]
		public void InternalAuthNeedsTheSignatureOfItsDateAndUser()
		{
			DreamMessage request = DreamMessage.Ok();
			// The headers copied from the authenticated plug make a valid request. A bare date
			// with a user fails, and adding a user header to the valid request fails too, so the
			// check ties the signature to both date and user.
			foreach (var header in AuthenticatedServiceProxy.GetAuthenticatedPlug(serviceUrl).Headers)
			{
				request.Headers.Add(header.Key, header.Value);
			}
			DreamMessage dateOnly = DreamMessage.Ok();
			dateOnly.Headers.Add("x-bnk-custom-internal-auth", DateTime.UtcNow.ToString(CultureInfo.InvariantCulture));
			dateOnly.Headers.Add("x-bnk-custom-internal-user", "me");
			string user;

			Assert.True(AuthenticatedServiceProxy.IsValidRequest(request, out user));
			Assert.False(AuthenticatedServiceProxy.IsValidRequest(dateOnly, out user));
			request.Headers.Add("x-bnk-custom-internal-user", "me");
			Assert.False(AuthenticatedServiceProxy.IsValidRequest(request, out user));
		}

		[Fact]
		public void PurgeListsArriveAsProjectJobPairs()
		{
			var purge = new Dictionary<string, string> { { "House", Guid.NewGuid().ToString() }, { "Shed", Guid.NewGuid().ToString() } };
			var keep = new Dictionary<string, string> { { "Barn", Guid.NewGuid().ToString() } };

			QueueServiceProxy.SetJobPurgeList(serviceUrl, purge);
			QueueServiceProxy.SetJobPurgeExclusionList(serviceUrl, keep);

			// The service stores whatever it unwrapped, so equality shows the pairs survived
			// wrapping, HTTP and unwrapping.
			Assert.Equal(purge, QueueRoutesService.PurgeLists["JobPurgeList"]);
			Assert.Equal(keep, QueueRoutesService.PurgeLists["JobPurgeExclusionList"]);
		}
	}

	public class JobStorageTests
	{
		[Fact]
		public void StoredJobTakesItsUploadsAndGivesBackItsInfoAndThumbnail()
		{
			Assert.NotNull(QueueStorage.BasePath);
			string project = ProjectFolder.Create();
			Guid jobId = Guid.NewGuid();
			// Storage calls take the texture path with forward slashes, while the missing-file
			// list reports it with the platform separator.
			string texture = ProjectFolder.TexturePath.Replace(Path.DirectorySeparatorChar, '/');
			using (var storage = new StorageEngine())
			{
				JobInfo job = storage.AddJob("alice", "House", UploadEngine.GenerateManifest(project), new Daldarix.RenderOutputSettings.Settings.RenderOutputSettings(), new RenderDeviceConfiguration(), jobId);
				// Right after AddJob every manifest file is missing; after the project file upload
				// only the texture is, and once the reference is copied the list is null rather
				// than empty.
				List<string> missingBefore = storage.GetMissingFilesList(jobId)["missing-file/@file-name"].Select(f => f.AsText).ToList();

				storage.UploadFile("alice", "House", jobId, "House.bif", "/", ProjectFolder.ProjectBytes);
				List<string> missingAfterOne = storage.GetMissingFilesList(jobId)["missing-file/@file-name"].Select(f => f.AsText).ToList();
				string reference = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "wood.png");
				Directory.CreateDirectory(Path.GetDirectoryName(reference));
				File.WriteAllBytes(reference, ProjectFolder.TextureBytes);
				// Takes the file from a path on disk instead of from bytes.
				storage.UploadReference("alice", "House", jobId, texture, "/", reference);

				Assert.Equal(new[] { "House.bif", ProjectFolder.TexturePath }.OrderBy(n => n), missingBefore.OrderBy(n => n));
				Assert.Equal(new[] { ProjectFolder.TexturePath }, missingAfterOne);
				Assert.Null(storage.GetMissingFilesList(jobId));
				string jobBif = StorageEngine.GetHashedJobBifPath("alice", "House", jobId);
				Assert.Equal(ProjectFolder.ProjectBytes, File.ReadAllBytes(Path.Combine(jobBif, "House.bif")));
				Assert.Equal(ProjectFolder.TextureBytes, File.ReadAllBytes(Path.Combine(jobBif, ProjectFolder.TexturePath)));
				// The hashed job path lies under the redirected base, so the configuration change
				// took effect.
				Assert.StartsWith(QueueStorage.BasePath, jobBif);

				// The info is saved as this test serializes it, so the status read back is the one
				// carried by the job that AddJob returned.
				job.Serialize().Save(StorageEngine.GetHashedJobInfoAbsoluteFilename("alice", "House", jobId));
				File.WriteAllBytes(StorageEngine.GetJobThumbnailAbsoluteFilename(jobId), new byte[] { 0xFF, 0xD8 });

				Assert.Equal(JobStatus.WaitingForFiles, StorageEngine.LoadJobInfoFile(jobId).JobStatus);
				Assert.Equal(new byte[] { 0xFF, 0xD8 }, storage.GetThumbnail(jobId));
			}
		}

		[Fact]
		public void UploadOutsideTheProjectIsRefused()
		{
			Assert.NotNull(QueueStorage.BasePath);
			Guid jobId = Guid.NewGuid();
			using (var storage = new StorageEngine())
			{
				storage.AddJob("bob", "Shed", UploadEngine.GenerateManifest(ProjectFolder.Create()), new Daldarix.RenderOutputSettings.Settings.RenderOutputSettings(), new RenderDeviceConfiguration(), jobId);

				// A file name that climbs out of the project folder with .. is refused with
				// ArgumentException.
				Assert.Throws<ArgumentException>(() => storage.UploadFile("bob", "Shed", jobId, "../../escape.bif", "/", ProjectFolder.ProjectBytes));
			}
		}
	}

	public class RenderCachePurgeTests
	{
		/// <summary>
		/// Lays out a cached job: its project file under the hashed job path and a render in its
		/// public output folder. The folder time is set after the file is written, because adding a
		/// file updates the folder's last write time.
		/// </summary>
		private static Guid CachedJob(string user, string project, int daysOld)
		{
			Guid jobId = Guid.NewGuid();
			string bif = StorageEngine.GetHashedJobBifPath(user, project, jobId);
			Directory.CreateDirectory(bif);
			File.WriteAllBytes(Path.Combine(bif, "House.bif"), ProjectFolder.ProjectBytes);
			string output = StorageEngine.GetPublicJobOutputPath(jobId);
			Directory.CreateDirectory(output);
			File.WriteAllBytes(Path.Combine(output, "render.png"), new byte[] { 1 });
			Directory.SetLastWriteTime(output, DateTime.Now.AddDays(-daysOld));
			return jobId;
		}

		[Fact]
		public void PurgeRemovesTheOldJobAndKeepsTheNewOne()
		{
			Assert.NotNull(QueueStorage.BasePath);
			Guid oldJob = CachedJob("carol", "Old", 100);
			Guid newJob = CachedJob("carol", "New", 1);

			// One poll removes both the hashed folder and the output of the job whose output is
			// 100 days old, while the 1-day job keeps both.
			new RenderCacheCleaner().Poll();

			Assert.False(Directory.Exists(StorageEngine.GetHashedJobPath("carol", "Old", oldJob)));
			Assert.False(Directory.Exists(StorageEngine.GetPublicJobOutputPath(oldJob)));
			Assert.True(Directory.Exists(StorageEngine.GetHashedJobBifPath("carol", "New", newJob)));
			Assert.True(Directory.Exists(StorageEngine.GetPublicJobOutputPath(newJob)));
		}

		[Fact]
		public void PurgeSparesAnOldJobWhileItUploads()
		{
			Assert.NotNull(QueueStorage.BasePath);
			Guid uploading = CachedJob("dave", "Busy", 100);
			var cleaner = new RenderCacheCleaner();
			// A locked job keeps its files through a poll even at 100 days; the unlock is in
			// finally so a failing poll leaves nothing locked.
			cleaner.LockUploadingJob(uploading);
			try
			{
				cleaner.Poll();
			}
			finally
			{
				cleaner.UnlockUploadingJob(uploading);
			}

			Assert.True(Directory.Exists(StorageEngine.GetHashedJobBifPath("dave", "Busy", uploading)));
		}

		[Fact]
		public void ClearingTheLastJobOfAProjectRemovesTheProject()
		{
			Assert.NotNull(QueueStorage.BasePath);
			Guid job = CachedJob("erin", "Cabin", 1);
			// Creates the project-level bif folder as well; after clearing the project's only job,
			// the whole project folder must be gone.
			Directory.CreateDirectory(StorageEngine.GetHashedProjectBifPath("erin", "Cabin"));

			new RenderCacheCleaner().ClearUserProjectJob("erin", "Cabin", job.ToString());

			Assert.False(Directory.Exists(StorageEngine.GetHashedProjectPath("erin", "Cabin")));
		}

		[Fact]
		public void PurgeListPurgesItsJob()
		{
			Assert.NotNull(QueueStorage.BasePath);
			Guid purged = CachedJob("frank", "Hut", 1);
			Guid kept = CachedJob("frank", "Hut", 1);

			// The list maps project name to job ID with no user. Only the named job is purged, and
			// a second job of the same user and project stays.
			new RenderCacheCleaner().AddToPurgeList(new Dictionary<string, string> { { "Hut", purged.ToString() } });

			Assert.False(Directory.Exists(StorageEngine.GetHashedJobPath("frank", "Hut", purged)));
			Assert.False(Directory.Exists(StorageEngine.GetPublicJobOutputPath(purged)));
			Assert.True(Directory.Exists(StorageEngine.GetHashedJobBifPath("frank", "Hut", kept)));
		}
	}
}
