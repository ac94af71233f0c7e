/*
 * Drives the queue UI's view models against a real queue server process and the server's
 * configuration files. ServiceCheckedQueueClient gives QueueViewModel the client's upload without
 * its check of the Windows service. The options tests write the program data copy of the server's
 * configuration and delete it afterwards so that it does not carry into later tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Windows.Threading;
using System.Xml.Linq;
using Daldarix.Cloud.Common;
using Daldarix.Common.DataModel.RenderJob;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.UI;
using Daldarix.Queue.ApplicationLayer.ViewModels;
using Daldarix.Queue.Client.Interfaces;
using Daldarix.Queue.Client.Manage;
using Daldarix.Queue.Server;
using Daldarix.Queue.UI.ViewModels;
using Daldarix.Tests.Cloud;
using Daldarix.Tests.Queue;
using Moq;
using Xunit;

namespace Daldarix.Tests.QueueUi
{
	public class QueueUiTests
	{
		/// <summary>
		/// Passed to ProductSettingsExtensions to find the same configuration file that the options
		/// view model writes.
		/// </summary>
		private const string QueueServerExeName = "VelroRo.Queue.Server";

		/// <summary>
		/// The queue client's upload behind its check of the queue's Windows service, which cannot
		/// run here.
		/// </summary>
		private sealed class ServiceCheckedQueueClient : IQueueClient
		{
			private readonly QueueClient client;

			internal ServiceCheckedQueueClient(QueueClient client)
			{
				this.client = client;
			}

			public void DoEnqueueFileInQueueInParallel(IRenderJobDm renderJobDm, string queuehost)
			{
				// Makes the same two non-public calls as SendProject in the server tests: it sets
				// up the server for the host, then passes the job and host as one object array.
				typeof(QueueClient).GetMethod("SetupServer", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(client, new object[] { queuehost });
				typeof(QueueClient).GetMethod("HandleEnqueueFileInQueue", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(client, new object[] { new object[] { renderJobDm, queuehost } });
			}
		}

		[Fact]
		public void DroppedProjectPackageIsQueuedOnTheLocalQueueServer()
		{
			using (var server = new QueueServerProcess(testOnly: true, isLocalQueue: true))
			{
				// The package is a zip of a fresh project folder, named House.svpj inside its own
				// temp folder.
				string package = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "House.svpj");
				Directory.CreateDirectory(Path.GetDirectoryName(package));
				ZipFile.CreateFromDirectory(ProjectFolder.Create(), package);
				var shared = new Mock<ISharedApplicationSettings>();
				// The client sends to the server's port and records each queued job's id and URL
				// in queued.
				shared.SetupProperty(s => s.LocalQueuePort, server.Port);
				var queued = new Dictionary<Guid, string>();
				shared.Setup(s => s.QueuedJobs).Returns(queued);
				var client = new QueueClient(Mock.Of<INotifications>(), shared.Object, Dispatcher.CurrentDispatcher, new DummyProgressManager(), Mock.Of<IProductSettings>(), Mock.Of<IUserSettings>());

				// The test reads queued right after this call, so AddProjectFile must return only
				// once the job is queued.
				new QueueViewModel(shared.Object, new ServiceCheckedQueueClient(client)).AddProjectFile(package);

				// The job is looked up on the URL the client recorded, which must be the server's.
				JobInfo job = QueueServiceProxy.TryGetJobInfo(queued.Values.Single(), queued.Keys.Single(), out _);
				Assert.Equal(server.Url, queued.Values.Single());
				Assert.Equal("House", job.ProjectName);
				Assert.Contains(job.JobId, QueueServiceProxy.GetJobList(server.Url, job));
			}
		}

		/// <summary>
		/// The options are written into the queue server's configuration in the program data
		/// folder; the message box that reports it afterwards is WPF, which does not run here.
		/// </summary>
		[Fact]
		public void OptionsAreSavedIntoTheQueueServersConfiguration()
		{
			Assert.NotNull(QueueStorage.BasePath);
			// The program data copy, whose folder is created below if it is missing.
			string written = ProductSettingsExtensions.GetTargetConfigurationPathForWriting(QueueServerExeName);
			Directory.CreateDirectory(Path.GetDirectoryName(written));
			var product = new Mock<IProductSettings>();
			// The options view model reaches the server's configuration through the related
			// products.
			product.Setup(p => p.RelatedProducts).Returns(new List<IProductSettings> { new QueueServerProductSettings() });
			var options = new QueueOptionsViewModel(Mock.Of<ISharedApplicationSettings>(), product.Object) { QueuePort = "8130", RenderTimeout = 99 };

			try
			{
				// Record.Exception swallows the message box failure, which comes after the file is
				// written.
				Record.Exception(() => options.CopyViewModelToDataModel());

				XDocument config = ProductSettingsExtensions.LoadConfiguration(QueueServerExeName);
				Func<string, string> setting = name => config.Descendants("setting").Single(s => (string)s.Attribute("name") == name).Element("value").Value;
				// Once it is written, the program data copy is the one that is read back.
				Assert.Equal(written, ProductSettingsExtensions.GetTargetConfigurationPathForReading(QueueServerExeName));
				Assert.Equal("8130", setting("PowerboostClusterHeadNodePort"));
				Assert.Equal("http://localhost:8130/Queue", setting("QueueEndpoint"));
				Assert.Equal("99", setting("MaxRenderInactivityInSeconds"));
			}
			finally
			{
				File.Delete(written);
			}
		}

		[Fact]
		public void SavingTheQueueOptionsKeepsThePowerboostPortAndUserName()
		{
			Assert.NotNull(QueueStorage.BasePath);
			string written = ProductSettingsExtensions.GetTargetConfigurationPathForWriting(QueueServerExeName);
			Directory.CreateDirectory(Path.GetDirectoryName(written));
			var product = new Mock<IProductSettings>();
			product.Setup(p => p.RelatedProducts).Returns(new List<IProductSettings> { new QueueServerProductSettings() });
			var shared = new Mock<ISharedApplicationSettings>();
			// SetupProperty with a value makes each property store what is assigned, starting from
			// that value; LocalQueuePort starts at its default.
			shared.SetupProperty(s => s.PowerboostPort, 8034);
			shared.SetupProperty(s => s.PowerboostUserName, "erin");
			shared.SetupProperty(s => s.LocalQueuePort);

			try
			{
				var options = new QueueOptionsViewModel(shared.Object, product.Object) { QueuePort = "8130" };
				Record.Exception(() => options.CopyViewModelToDataModel());

				// Saving parses the text 8130 into the local queue port and leaves the other two
				// settings as they were.
				Assert.Equal(8130, shared.Object.LocalQueuePort);
				Assert.Equal(8034, shared.Object.PowerboostPort);
				Assert.Equal("erin", shared.Object.PowerboostUserName);
			}
			finally
			{
				// Removes the written configuration even when an assertion fails.
				File.Delete(written);
			}
		}
	}
}
