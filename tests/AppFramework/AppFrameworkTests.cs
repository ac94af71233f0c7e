/*
 * Tests the application framework's command line, settings, file-kind checks and modes. The
 * private Arguments class acts as both the runtime environment and the data folders. That lets a
 * test hand CommandLine its arguments, and hand the shared settings a product folder under a
 * temporary directory, which Dispose deletes if it was created. UserSettings takes no folder, so
 * what one instance saves the next new instance reads. The round-trip test therefore resets and
 * saves in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Daldarix.Common.AppFramework;
using Daldarix.Common.AppFramework.Contexts;
using Daldarix.Common.AppFramework.Environment;
using Daldarix.Common.AppFramework.Modes;
using Daldarix.Common.Interfaces.IO;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.ViewModels;
using Daldarix.ObjectPanarchy.Panarchy;
using Xunit;

namespace Daldarix.Tests.AppFramework
{
	public class BootstrapServicesTests : IDisposable
	{
		private readonly string _dir = Path.Combine(Path.GetTempPath(), "appframework-" + Guid.NewGuid().ToString("N"));

		public void Dispose()
		{
			if (Directory.Exists(_dir))
				Directory.Delete(_dir, true);
		}

		private class Arguments : IRuntimeEnvironment, IUserApplicationDataFolders
		{
			public bool IsRunningFromSourceTree => false;
			public string[] CommandLineArguments { get; set; }
			public string ProductFolder { get; set; }
		}

		[Fact]
		public void CommandLine_SplitsDefaultValuesAndOptions()
		{
			// Arguments before any option form the default option. An option name after one or two
			// dashes takes the arguments that follow it, up to the next option.
			var commandLine = new CommandLine(new Arguments { CommandLineArguments = new[] { "a.svpj", "-import", "b.obj", "c.obj", "--NoTray" } });

			Assert.Equal(new[] { "a.svpj" }, commandLine.GetDefaultOption());
			Assert.Equal(new[] { "b.obj", "c.obj" }, commandLine.GetOption("import"));
			// An option given with no values yields an empty list, and one never given yields
			// null. The lookup ignores case, since "NoTray" is found as "notray".
			Assert.Empty(commandLine.GetOption("notray"));
			Assert.Null(commandLine.GetOption("phid"));
		}

		[Fact]
		public void BootstrapContext_BuildsTheNamedImplementations()
		{
			var boot = ContextManager.CreateStandaloneManager().PromoteDefault<IAppFrameworkBootstrapContext>();

			Assert.IsType<CommandLine>(boot.Get<ICommandLine>());
			Assert.IsType<UserSettings>(boot.Get<IUserSettings>());
			// Assert.Same checks that both services hand out the same string instance.
			Assert.Same(boot.Get<IUserSettings>().ModelsFolder, boot.Get<IUserFolders>().ModelsFolder);
			Assert.True(Directory.Exists(boot.Get<IUserApplicationDataFolders>().ProductFolder));
			// The file-operations service must see the framework's own assembly file.
			Assert.True(boot.Get<IFileOperations>().Exists(typeof(CommandLine).Assembly.Location));
		}

		[Fact]
		public void SharedSettings_SavedAndReadBack()
		{
			var folders = new Arguments { ProductFolder = Directory.CreateDirectory(_dir).FullName };
			var job = Guid.NewGuid();
			var settings = new SharedApplicationSettings(folders) { PowerboostServer = "127.0.0.1", PowerboostPort = 9000, UserUICulture = CultureInfo.GetCultureInfo("de-DE") };
			// The queued-job dictionary is saved along with the scalar settings and read back by
			// key.
			settings.QueuedJobs.Add(job, "http://127.0.0.1:9000/queue");
			settings.Save();

			var read = new SharedApplicationSettings(folders);

			Assert.Equal("127.0.0.1", read.PowerboostServer);
			Assert.Equal(9000, read.PowerboostPort);
			Assert.Equal("http://127.0.0.1:9000/queue", read.QueuedJobs[job]);
			Assert.Equal("de-DE", read.UserUICulture.Name);
			// Values never set keep their defaults after reading back: no projects folder, and 60
			// days.
			Assert.Null(read.ProjectsFolder);
			Assert.Equal(60, read.DeleteAfterDays);
		}

		[Fact]
		public void SharedSettings_AbsentFileGivesDefaults()
		{
			// _dir is not created in this test, so no settings file can exist there.
			var settings = new SharedApplicationSettings(new Arguments { ProductFolder = _dir });

			Assert.Equal(8030, settings.LocalQueuePort);
			Assert.Empty(settings.QueuedJobs);
			Assert.Equal("Dark", settings.CurrentUITheme);
		}

		[Fact]
		public void UserSettings_SavedReadBackAndReset()
		{
			var settings = new UserSettings();
			try
			{
				// The folders are rooted in _dir; the materials folder is expected as
				// "Appearances" and the models folder as "Models".
				settings.SetAllFolders(_dir, null);
				settings.SetLibraryFolderVisibility(LibraryType.Lights, false);
				settings.AnimationFramesPerSecond = 24;
				settings.Save();

				var read = new UserSettings();

				Assert.Equal(Path.Combine(_dir, "Appearances"), read.MaterialsFolder);
				Assert.Equal(Path.Combine(_dir, "Models"), new UserFolders(read).GetUserFolderPath(LibraryType.Models));
				Assert.False(read.GetLibraryFolderVisibility(LibraryType.Lights));
				// Only the library hidden explicitly reads back as hidden; the others stay
				// visible.
				Assert.True(read.GetLibraryFolderVisibility(LibraryType.Cameras));
				Assert.Equal(24, read.AnimationFramesPerSecond);
			}
			finally
			{
				// Resetting in finally keeps the saved values from reaching other tests even if an
				// assertion fails.
				settings.ResetAndSave();
			}

			Assert.Equal(30, new UserSettings().AnimationFramesPerSecond);
			Assert.True(string.IsNullOrEmpty(new UserSettings().MaterialsFolder));
		}

		[Fact]
		public void UserSettings_ConfigureCreatesMissingFolders()
		{
			var settings = new UserSettings { DocumentsFolder = _dir };

			// Creates the subfolders under DocumentsFolder and fills in derived folders such as
			// Autosave.
			settings.ConfigureAndCreateAnyMissingPaths();

			Assert.True(Directory.Exists(Path.Combine(_dir, "Textures")));
			Assert.Equal(Path.Combine(_dir, "Autosave"), settings.AutosaveFolder);
		}

		[Fact]
		public void UserSettings_TilingStrategyFollowsGraphicsMemory()
		{
			var settings = new UserSettings();
			// The 1024L keeps the arithmetic in long: 16 GiB is 17179869184 bytes, beyond the int
			// range.
			const long GiB = 1024L * 1024 * 1024;

			// 6 GiB gives Conservative, 8 GiB Default and 16 GiB Optimistic.
			Assert.Equal(TilingStrategy.Conservative, settings.FindAppropriateTilingStrategy(6 * GiB));
			Assert.Equal(TilingStrategy.Default, settings.FindAppropriateTilingStrategy(8 * GiB));
			Assert.Equal(TilingStrategy.Optimistic, settings.FindAppropriateTilingStrategy(16 * GiB));
		}
	}

	public class FileKindTests
	{
		[Fact]
		public void PackageExtensions_AreRecognisedWhateverTheirCase()
		{
			Assert.True(DaldarixFileOperations.ContainsDaldarixProjectPackageFileExtension(@"C:\a\Car.SVPJ"));
			Assert.True(DaldarixFileOperations.ContainsDaldarixPackageFileExtension("paint.svap"));
			Assert.True(DaldarixFileOperations.ContainsDaldarixCameraPackageFileExtension("front.bcf"));
			Assert.True(DaldarixFileOperations.ContainsDaldarixHotKeyFileExtension("keys.XML"));
			Assert.False(DaldarixFileOperations.ContainsDaldarixPackageFileExtension("car.obj"));
			// A bare name with no dot does not count as a package file.
			Assert.False(DaldarixFileOperations.ContainsDaldarixPackageFileExtension("svpj"));
		}
	}

	public class ModeTests
	{
		[Fact]
		public void ManipulateMode_RemovedHandlerIsNoLongerCalled()
		{
			var mode = new ManipulateMode();
			int calls = 0;
			EventHandler<EventArgs> handler = (sender, e) => calls++;
			mode.ModeChanged += handler;
			// With the handler attached, NextMode raises ModeChanged once. After removal the
			// second call adds nothing, leaving 1.
			mode.NextMode();

			mode.ModeChanged -= handler;
			mode.NextMode();

			Assert.Equal(1, calls);
		}
	}
}
