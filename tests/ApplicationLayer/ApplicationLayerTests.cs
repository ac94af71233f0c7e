/*
 * Tests the main application's non-window logic against a temporary folder that each test instance
 * creates and Dispose deletes. Render and cluster profile providers write to and read from that
 * folder as the product folder, with each read done through a new provider so the data comes from
 * the file. Other tests read the queue server's settings from an exe config written beside the
 * assemblies, drive the first-run folder repair through a mocked user settings object, check that
 * adding a render job with output raises a checksum record, and check edition features, a deleted
 * node's subscriptions and the error report icon. That icon is reached by reflection on the view
 * model's type name.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Daldarix.Applications.Visualize;
using Daldarix.Common.AppFramework.Modes;
using Daldarix.Common.AppFramework.ProductSettings;
using Daldarix.Common.AppFramework.Contexts;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.DataModel.Asset;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.RenderJob;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Import;
using Daldarix.Common.Interfaces.IO;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.Thumbnail;
using Daldarix.Common.Interfaces.UI;
using Daldarix.Common.Interfaces.ViewModels;
using Daldarix.LocalizationResources.RenderingResources;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using Daldarix.LocalizationResources.TooltipResources;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Rendering.ApplicationLayer.ClusterProfiles;
using Daldarix.Rendering.ApplicationLayer.Controllers;
using Daldarix.Rendering.ApplicationLayer.ImportDialog;
using Daldarix.Rendering.ApplicationLayer.RenderJob;
using Daldarix.Rendering.ApplicationLayer.RenderOutput;
using Daldarix.Rendering.ApplicationLayer.ViewModels;
using Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes;
using Daldarix.Tests.Manipulate;
using Moq;
using Xunit;

namespace Daldarix.Tests.ApplicationLayer
{
	/// <summary>
	/// The main application's settings files, its edition's features and the document jobs of its
	/// controllers that need no window.
	/// </summary>
	public class ApplicationLayerTests : IDisposable
	{
		/// <summary>
		/// A new folder with a unique name for each test instance, since xUnit builds one instance
		/// per test.
		/// </summary>
		private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "app-" + Guid.NewGuid().ToString("N"))).FullName;

		public void Dispose()
		{
			// Deletes recursively; the immutable-folder test must clear its flag first or this
			// would fail.
			Directory.Delete(_dir, true);
		}

		/// <summary>
		/// Each call builds a new mock whose ProductFolder is the test folder.
		/// </summary>
		private IUserApplicationDataFolders ProductFolder => Mock.Of<IUserApplicationDataFolders>(f => f.ProductFolder == _dir);

		[Fact]
		public void RenderProfiles_FirstReadSeedsThePresets_LaterReadsTheSavedFile()
		{
			var userSettings = Mock.Of<IUserSettings>(u => u.ImagesFolder == _dir);

			// With no saved file yet, the first read yields exactly one preset, named from the
			// resource, unlocked and writing to the images folder.
			var preset = Assert.Single(new RenderProfilesDataProvider(ProductFolder, userSettings).GetRenderProfiles());
			Assert.Equal(RenderingOptionsResource.RO_RenderProfile, preset.Name);
			Assert.False(preset.Locked);
			Assert.Equal(_dir, preset.RenderDefinition.OutputPath);

			preset.Name = "Studio";
			// Saving and then reading each go through a new provider, so the names and Locked
			// flags must come back from the file, in order.
			new RenderProfilesDataProvider(ProductFolder, userSettings).SaveRenderProfiles(new[] { preset, new RenderProfile { Name = "Night", Locked = true } });
			var read = new RenderProfilesDataProvider(ProductFolder, userSettings).GetRenderProfiles().ToList();

			Assert.Equal(new[] { "Studio", "Night" }, read.Select(p => p.Name));
			Assert.Equal(new[] { false, true }, read.Select(p => p.Locked));
		}

		[Fact]
		public void RenderProfiles_TheSeededDefaultProfileIsListed()
		{
			var provider = new RenderProfilesDataProvider(ProductFolder, Mock.Of<IUserSettings>(u => u.ImagesFolder == _dir));
			IFeatureSettings features = new VisualizeProductSettings(Mock.Of<ICommandLine>()).FeatureSettings;

			// The view model lists the one seeded profile, with real edition features and mocked
			// notifications.
			var profile = Assert.Single(new RenderingProfilesViewModel(provider, features, Mock.Of<INotifications>()).RenderProfilesView);

			Assert.Equal(RenderingOptionsResource.RO_RenderProfile, profile.Name);
			Assert.Equal(CaptureMode.Render, profile.CaptureModeVal);
		}

		[Fact]
		public void ClusterProfiles_SavedInTheProductFolder_ReadBackAndResolveTheirAddresses()
		{
			var provider = new ClusterProfilesXMLDataProvider(ProductFolder);
			// No file yet, so no profiles.
			Assert.Empty(provider.GetClusterProfiles());

			provider.SaveClusterProfiles(new[]
			{
				new ClusterProfile { ClusterName = "Farm", Address = "render-host", IsVcaCluster = true, RequestedNodes = 4, StreamingBitrate = 20 },
				new ClusterProfile { ClusterName = "Office", Address = "render-host:9000/cluster", Password = "s3cret" }
			});
			var read = provider.GetClusterProfiles().ToList();

			// The saved file does not hold the password as written, yet reading it back gives the
			// password.
			Assert.DoesNotContain("s3cret", File.ReadAllText(Path.Combine(_dir, "ClusterProfiles.xml")));
			Assert.Equal("s3cret", read[1].Password);

			Assert.Equal(new[] { "Farm", "Office" }, read.Select(p => p.ClusterName));
			Assert.Equal(4, read[0].RequestedNodes);
			Assert.Equal(20f, read[0].StreamingBitrate);
			// The address gains the wss scheme; this cluster's address has no port, so 443 is
			// added; the second keeps its own port and path, and a non-VCA cluster without a port
			// gets 8998 and /vizboost.
			Assert.Equal("wss://render-host:443", read[0].GetResolvedAddress());
			Assert.Equal("wss://render-host:9000/cluster", read[1].GetResolvedAddress());
			Assert.Equal("wss://render-host:8998/vizboost", ClusterProfile.GetResolvedAddressFrom(false, "render-host"));
		}

		[Fact]
		public void LocalQueueSettings_AreReadFromTheQueueServersExeConfig()
		{
			// The queue server's product settings name its exe; its config is read beside the
			// application's assemblies while the program data folder holds none.
			string exeName = "QueueServer-" + Guid.NewGuid().ToString("N");
			// A unique exe name keeps this config from meeting any other file beside the
			// assemblies.
			string config = Path.Combine(Path.GetDirectoryName(typeof(IProductSettings).Assembly.Location), exeName + ".exe.config");
			var values = new Dictionary<string, object> { { "PowerboostClusterHeadNodePort", 8123 }, { "StorageEngineBasePath", _dir }, { "DeleteFilesOlderThanXDays", 30 },
				{ "DeleteFilesIfLessThanXPercentOfDiskSpaceAvailable", 5 }, { "MaxRenderInactivityInSeconds", 600 } };
			new XDocument(new XElement("configuration", new XElement("applicationSettings", new XElement("Settings",
				values.Select(v => new XElement("setting", new XAttribute("name", v.Key), new XElement("value", v.Value))))))).Save(config);
			// The queue server is found among the related products by its product name and names
			// the exe.
			var queueServer = Mock.Of<IProductSettings>(p => p.ProductName == RelatedProductsHelper.QUEUE_PRODUCT_NAME && p.ExeName == exeName);
			try
			{
				var settings = new LocalQueueSettings(Mock.Of<IProductSettings>(p => p.RelatedProducts == new List<IProductSettings> { queueServer }));

				// Equal on object arrays compares each element with its runtime type, so the port
				// must come back as a string and the others as ints.
				Assert.Equal(new object[] { "8123", _dir, 30, 5, 600 },
					new object[] { settings.QueuePort, settings.QueueOutputDirectory, settings.DeleteAfterDays, settings.DeleteBelowPercent, settings.RenderTimeout });
			}
			finally
			{
				// The config lies outside the test folder, so Dispose would not remove it.
				File.Delete(config);
			}
		}

		[Fact]
		public void ImportSettings_AfterTheSwImportSwitchTheSelectedGroupingCarriesItsSwTooltip()
		{
			var settings = new ImportSettingsViewModel(Mock.Of<IComposerProductSettings>(), new List<CoordinateAxes>())
			{
				MaterialGroupingModes = new List<ImportMaterialMappingGroupingTypes> { ImportMaterialMappingGroupingTypes.Automatic, ImportMaterialMappingGroupingTypes.Material },
				MaterialGroupingMode = ImportMaterialMappingGroupingTypes.Automatic
			};

			// The switch comes after the grouping is chosen, so the tooltip of the selection
			// already made must change.
			settings.IsSWImport = true;

			Assert.Equal(TooltipResource.IMMGT_SWAutomatic, settings.MaterialGroupingModeWithToolTip.Tooltip);
		}

		[Fact]
		public void FirstRun_AFolderSettingTheCorruptUserConfigCannotReadIsSetUnderTheDocumentsFolder()
		{
			string modelsFolder = null;
			var settings = new Mock<IUserSettings>();
			settings.Setup(u => u.DocumentsFolder).Returns(_dir);
			settings.Setup(u => u.FolderDictionary).Returns(new Dictionary<LibraryType, PropertyInfo> { { LibraryType.Models, typeof(IUserSettings).GetProperty(nameof(IUserSettings.ModelsFolder)) } });
			// Reading the models folder throws a configuration error until a value is set; the
			// setter stores it, so the repair must survive the failed read and write a new path.
			settings.Setup(u => u.ModelsFolder).Returns(() => modelsFolder ?? throw new ConfigurationErrorsException("user.config is corrupt"));
			settings.SetupSet(u => u.ModelsFolder = It.IsAny<string>()).Callback<string>(value => modelsFolder = value);

			Assert.True(new FirstRunStuff(settings.Object).RepairAnyMissingPathsAndDefaultProject());
			// The new path is a Models folder under the documents folder, which the repair
			// creates.
			Assert.True(Directory.Exists(Path.Combine(_dir, "Models")));
		}

		[Fact]
		public void FirstRun_ADocumentsFolderThatRefusesNewFilesIsNotValid()
		{
			// The tests run as root, whom only an immutable folder refuses.
			string documents = Directory.CreateDirectory(Path.Combine(_dir, "Documents")).FullName;
			// The immutable flag is set by the chattr process, and the test waits for it before
			// checking.
			Process.Start(new ProcessStartInfo("chattr", "+i \"" + documents + "\"") { UseShellExecute = false }).WaitForExit();
			try
			{
				Assert.False(new FirstRunStuff(Mock.Of<IUserSettings>()).IsValidDocumentsFolder(documents));
			}
			finally
			{
				// Cleared in finally, or the folder could not be deleted in Dispose.
				Process.Start(new ProcessStartInfo("chattr", "-i \"" + documents + "\"") { UseShellExecute = false }).WaitForExit();
			}
		}

		[Fact]
		public void RenderJobChecksums_AJobAddedWithItsOutputIsHashedAndHandedToTheFileObserver()
		{
			var project = new ProjectDataModel { Inventory = new InventoryDataModel() };
			var document = new Mock<IProjectDocument>();
			var manager = new RenderJobChecksumManager(document.Object, Mock.Of<IUndoRedoDataProvider>(p => p.Project == project));
			// The manager is built up and the document raises Initialized before the handler is
			// added, so only the job added below is reported.
			manager.OnBuiltUp(null);
			document.Raise(d => d.Initialized += null, EventArgs.Empty);
			var added = new List<IOutputItemDm>();
			manager.RecordsAltered += (s, e) => { if (e.ActionType == ActionType.Added) added.AddRange(e.ChangedItems); };

			string frame = Path.Combine(_dir, "Frame000001.png");
			// The output file exists before the job reaches the project, since its checksum is
			// taken from it.
			File.WriteAllText(frame, "frame");
			var item = new OutputItemDm(frame);
			var job = new RenderJobDm();
			job.RenderOutputDm.Add(item);
			project.RenderJobs.Add(job);

			Assert.Equal(new IOutputItemDm[] { item }, added);
			Assert.True(item.IsChecksumValid);
			// A valid checksum of 128 characters.
			Assert.Equal(128, item.Checksum.Length);
		}

		[Fact]
		public void ProductFeatures_HaveTheProPacksWithoutTheDrivePack()
		{
			IFeatureSettings features = new VisualizeProductSettings(Mock.Of<ICommandLine>()).FeatureSettings;

			Assert.True(features.SupportsAnimation && features.SupportsConfigurations && features.SupportsLights);
			Assert.True(features.SupportsQueue);
			Assert.False(features.SupportsStellar);
			Assert.True(features.SupportsMultiViewports);
			Assert.False(features.SupportsQuadViewports);
			// Neither physics nor the automobile modes are in this edition.
			Assert.False(features.SupportsPhysics || features.SupportsAutomobileModes);
		}

		[Fact]
		public void DeletedNode_NoLongerFollowsTheUserSettings()
		{
			var settings = new Mock<IUserSettings>();
			var node = new BaseDataModelViewModel<IBaseDataModel>(Mock.Of<IUiChanger>(), Mock.Of<IProjectPackageDataStoreProvider>(),
				Mock.Of<ICurrentViewportContextProvider>(), Mock.Of<IThumbnailQueue<IBaseDataModel>>(), settings.Object, Mock.Of<IUiPositionChanger>(),
				Mock.Of<IAnimationAssetAccessor>(), Mock.Of<IDeveloperSettings>(), Mock.Of<IComposerProductSettings>());
			var raised = new List<string>();
			node.PropertyChanged += (s, e) => raised.Add(e.PropertyName);

			// After deletion, a user settings change must raise nothing on the node.
			node.NodeDeleted();
			settings.Raise(u => u.PropertyChanged += null, new System.ComponentModel.PropertyChangedEventArgs(nameof(IUserSettings.ImagesFolder)));

			Assert.Empty(raised);
		}

		[Fact]
		public void ErrorReport_ErrorsShowTheErrorIcon_WarningsDoNot()
		{
			// The view model is found by its full type name and created through a non-public
			// constructor.
			var type = typeof(BaseViewModel).Assembly.GetType("Daldarix.Rendering.ApplicationLayer.ViewModels.ErrorReportingViewModel");
			NotificationIcon IconFor(ErrorSeverities severity)
			{
				var viewModel = Activator.CreateInstance(type, true);
				type.GetProperty("ErrorReport").SetValue(viewModel, new ErrorReport("Failed", severity, null));
				return (NotificationIcon)type.GetProperty("NotificationIcon").GetValue(viewModel);
			}

			Assert.Equal(NotificationIcon.Error, IconFor(ErrorSeverities.Major));
			Assert.Equal(NotificationIcon.Error, IconFor(ErrorSeverities.Fatal));
			// Minor reports show some other icon.
			Assert.NotEqual(NotificationIcon.Error, IconFor(ErrorSeverities.Minor));
		}
	}
}
