/*
 * Tests saving and reopening project, material and camera packages, upgrading older project and
 * hot-key XML to the current version, the document-level save and load flow, undo and redo, and
 * XML serialization under different cultures. PackageTestBase gives each test instance a new
 * folder under the temp path, a temp directory manager and a progress state, and its Dispose
 * removes them, so tests never see each other's files. Most tests build data models in memory,
 * write them through a store or a load/save class, read them back and compare fields. The
 * migration tests first write a current file, then edit its Version attribute or content, so the
 * converters and the store see an older or newer file.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Daldarix.Common.AppFramework.Contexts;
using Daldarix.Common.Base.General;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Asset;
using Daldarix.Common.DataModel.Contexts;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.DataStore;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Project.Versioning;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;
using Moq;
using Xunit;

namespace Daldarix.Tests.Project
{
	/// <summary>
	/// A folder of its own under the temp path and a temp directory manager, both removed again.
	/// </summary>
	public abstract class PackageTestBase : IDisposable
	{
		/// <summary>
		/// The "N" format gives 32 hex digits with no hyphens, so each instance gets a distinct
		/// folder name; the constructor creates the folder and Dispose deletes it.
		/// </summary>
		protected readonly string Folder = Path.Combine(Path.GetTempPath(), "project-tests-" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// Disposed before the folder is deleted in Dispose.
		/// </summary>
		protected readonly TempDirectoryManager Temp = new TempDirectoryManager();
		protected readonly DummyProgressState Progress = new DummyProgressState();

		protected PackageTestBase()
		{
			Directory.CreateDirectory(Folder);
		}

		/// <summary>
		/// Returns a new instance on each call, so every test owns its material; the round-trip
		/// tests check the red channel 0.8 and the green channel 0.1 against these values.
		/// </summary>
		protected static InventoryMaterialDataModel RedPlastic()
		{
			return new InventoryMaterialDataModel { Name = "Red plastic", Material = new PlasticMaterial { DiffuseColor = new Color3F(0.8f, 0.1f, 0.1f) } };
		}

		/// <summary>
		/// xUnit calls Dispose after each test because the class implements IDisposable; the
		/// recursive delete also removes the work folders and the saved package files the tests
		/// made inside Folder.
		/// </summary>
		public void Dispose()
		{
			Temp.Dispose();
			Directory.Delete(Folder, true);
		}
	}

	public class ProjectPackageTests : PackageTestBase
	{
		/// <summary>
		/// Writes the project and currents into a working store under "work", saves that store to
		/// Showroom.svpj and returns the store that Load builds from the file, so the caller's
		/// asserts read objects that came from disk and not the originals.
		/// </summary>
		private IProjectPackageDataStore SaveAndOpen(ProjectDataModel project, ProjectCurrentsStorage currents)
		{
			var store = new ProjectPackageDataStore(Path.Combine(Folder, "work"));
			store.DataModelStore.UpdateValue(project);
			store.ProjectCurrentsStore.UpdateValue(currents);
			var loadSave = new ProjectPackageLoadSave(Temp, null, null);
			string file = Path.Combine(Folder, "Showroom.svpj");
			// The package file name is fixed here; the zip test reopens the same path.
			loadSave.Save(file, store, Progress, null);
			return loadSave.Load(file, Progress);
		}

		[Fact]
		public void SavedProject_OpensWithTheSameContent()
		{
			var project = new ProjectDataModel { Name = "Showroom", Inventory = new InventoryDataModel() };
			project.Inventory.AddMaterial(RedPlastic());
			var world = new WorldDataModel { Name = "World" };
			var camera = new CameraDataModel { Name = "Front", Position = Matrix34.Translation(new Float3(0, 1.5f, 6)) };
			world.AddCamera(camera);
			var modelSet = new ModelSetDataModel { Name = "Cars" };
			modelSet.AddModel(new ModelInstanceDataModel { Name = "Coupe" });
			world.AddModelSet(modelSet);
			project.AddWorld(world);

			// The currents storage holds GUIDs, not object references; FetchCurrents resolves them
			// against the opened project, which is why the last assert expects the opened camera
			// instance itself.
			var opened = SaveAndOpen(project, new ProjectCurrentsStorage { World = world.Guid, Camera = camera.Guid });
			var openedProject = opened.DataModelStore.GetValue();

			Assert.Equal(project.Guid, openedProject.Guid);
			Assert.Equal("Showroom", openedProject.Name);
			var material = openedProject.Inventory.Materials.Single();
			Assert.Equal("Red plastic", material.Name);
			// IsType fails the test unless the material type survives the round trip, and returns
			// the typed material so its colour can be read.
			Assert.Equal(0.8f, Assert.IsType<PlasticMaterial>(material.Material).DiffuseColor.R);
			var openedWorld = openedProject.Worlds.Single();
			var openedCamera = openedWorld.Cameras.Single();
			Assert.Equal("Front", openedCamera.Name);
			Assert.Equal(6f, openedCamera.Position.d.Z);
			Assert.Equal("Coupe", openedWorld.ModelSets.Single().Models.Single().Name);
			// Same checks reference identity, proving the current camera was looked up in the
			// opened project rather than copied.
			Assert.Same(openedCamera, opened.ProjectCurrentsStore.GetValue().FetchCurrents(openedProject).CurrentCamera);
		}

		[Fact]
		public void Package_HoldsTheOpenPackagingParts()
		{
			// An empty project is enough: the package parts are written whatever the content.
			SaveAndOpen(new ProjectDataModel { Name = "Empty", Inventory = new InventoryDataModel() }, new ProjectCurrentsStorage());

			// The saved package is opened as a plain zip; the content types entry, the _rels/.rels
			// relationships and the core-properties part are the parts the Open Packaging
			// Conventions require, next to the project's Project.xml and Currents.xml.
			using (var zip = ZipFile.OpenRead(Path.Combine(Folder, "Showroom.svpj")))
			{
				var names = zip.Entries.Select(entry => entry.FullName).ToList();
				Assert.Contains("Project.xml", names);
				Assert.Contains("Currents.xml", names);
				Assert.Contains("[Content_Types].xml", names);
				Assert.Contains("_rels/.rels", names);
				Assert.Contains("package/services/metadata/core-properties/properties.psmdcp", names);
			}
		}

		[Fact]
		public void OlderProjectXml_IsBroughtUpToTheCurrentVersion()
		{
			var project = new ProjectDataModel { Name = "Old", Inventory = new InventoryDataModel() };
			// UpdateValue writes the project as current-version XML to FilePath; the steps below
			// edit that file so it looks like a version 31 file.
			var store = new ProjectPackageDataStore(Path.Combine(Folder, "old"));
			store.DataModelStore.UpdateValue(project);
			var document = XDocument.Load(store.DataModelStore.FilePath);
			document.Root.SetAttributeValue("Version", "31");
			// The 31.10 step adds the time zone of a sky that has none (Tokyo, in radians); 31.01 halves corner rounding.
			var projectNode = document.Descendants("BaseNode").First();
			projectNode.Add(new XElement("PhysicalSkyData", new XElement("Latitude", "0.6228"), new XElement("Longitude", "2.4381"), new XElement("Time", "2020-06-01T12:00:00")));
			projectNode.Add(new XElement("CornerRounding", "0.5"));
			document.Save(store.DataModelStore.FilePath);

			// The current culture is switched to de-DE, whose decimal separator is a comma; the
			// "0.25" assert with a dot shows the converter reads and writes numbers independently
			// of the culture. The finally block restores the culture so later tests on the thread
			// are unaffected.
			var migrated = new MemoryStream();
			var culture = CultureInfo.CurrentCulture;
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				using (var file = File.OpenRead(store.DataModelStore.FilePath))
				{
					// Converts from 31 to the current version; the result carries "34" as its
					// Version.
					new ProjectVersioningManager().Convert(file, migrated, 31f, ProjectVersioningManager.CurrentVersion);
				}
			}
			finally
			{
				CultureInfo.CurrentCulture = culture;
			}
			var upgraded = XDocument.Load(migrated);
			Assert.Equal("34", upgraded.Root.Attribute("Version").Value);
			// The 0.5 written above, halved by the 31.01 step, gives 0.25.
			Assert.Equal("0.25", upgraded.Descendants("CornerRounding").Single().Value);
			// TimeZoneId is the element the migration added; the offset is checked at the sky's
			// own time and must be nine hours.
			var zone = TimeZoneHelpers.FindSystemTimeZoneById(upgraded.Descendants("PhysicalSkyData").Single().Element("TimeZoneId").Value);
			Assert.Equal(TimeSpan.FromHours(9), zone.GetUtcOffset(new DateTime(2020, 6, 1, 12, 0, 0)));

			// The converted stream was never written back, so GetValue reads the version 31 file
			// again, converts it itself on load and records the version it started from in
			// FileVersionBeingConverted.
			var opened = store.DataModelStore.GetValue();
			Assert.Equal(project.Guid, opened.Guid);
			Assert.Equal(31f, ((ProjectFileBasedBaseDataModelStore)store.DataModelStore).FileVersionBeingConverted);
		}

		[Fact]
		public void JointVariantPosition_TakesTheMatrixOfItsModel()
		{
			// The A, B and C rows form an identity rotation, so composing the two matrices only
			// adds their D rows, the translations.
			const string row = "<A X=\"1\" Y=\"0\" Z=\"0\"/><B X=\"0\" Y=\"1\" Z=\"0\"/><C X=\"0\" Y=\"0\" Z=\"1\"/>";
			string model = Guid.NewGuid().ToString(), joint = Guid.NewGuid().ToString();
			var input = new MemoryStream(System.Text.Encoding.UTF8.GetBytes("<Project Version=\"0.26\">" +
				"<Model Guid=\"" + model + "\"><Matrix>" + row + "<D X=\"10\" Y=\"0\" Z=\"0\"/></Matrix></Model>" +
				"<Joint Guid=\"" + joint + "\"><Matrix>" + row + "<D X=\"0\" Y=\"2\" Z=\"0\"/></Matrix></Joint>" +
				"<TreeNode><BaseNode Type=\"ModelVariantNode\"><ModelGuid>" + model + "</ModelGuid></BaseNode>" +
				"<TreeNode><BaseNode><JointGuid>" + joint + "</JointGuid><Position/></BaseNode></TreeNode></TreeNode></Project>"));
			var output = new MemoryStream();

			// From 0.26 to 0.27 the empty Position of the joint's node is filled from the joint's
			// matrix and the matrix of the model its parent ModelVariantNode names: with identity
			// rotations, (0, 2, 0) plus (10, 0, 0) gives (10, 2, 0).
			new ProjectVersioningManager().Convert(input, output, 0.26f, 0.27f);

			// ToArray copies the written bytes, so the document is read from the first byte
			// whatever position the output stream was left at.
			var d = XDocument.Load(new MemoryStream(output.ToArray())).Descendants("Position").Single().Element("D");
			Assert.Equal(new[] { "10", "2", "0" }, new[] { d.Attribute("X").Value, d.Attribute("Y").Value, d.Attribute("Z").Value });
		}

		[Fact]
		public void ProjectXmlWithoutVersion_GoesThroughEveryStep()
		{
			var project = new ProjectDataModel { Name = "Oldest", Inventory = new InventoryDataModel() };
			var world = new WorldDataModel { Name = "World" };
			world.AddCamera(new CameraDataModel { Name = "Front" });
			project.AddWorld(world);
			var store = new ProjectPackageDataStore(Path.Combine(Folder, "oldest"));
			store.DataModelStore.UpdateValue(project);
			var document = XDocument.Load(store.DataModelStore.FilePath);
			// With no Version attribute the file is treated as version 0, so opening it has to run
			// every conversion step up to the current version.
			document.Root.Attribute("Version").Remove();
			document.Save(store.DataModelStore.FilePath);

			var opened = store.DataModelStore.GetValue();

			Assert.Equal(0f, ((ProjectFileBasedBaseDataModelStore)store.DataModelStore).FileVersionBeingConverted);
			// The camera surviving all the steps shows no step loses the world's content.
			Assert.Equal("Front", opened.Worlds.Single().Cameras.Single().Name);
		}

		[Fact]
		public void ProjectXmlOfANewerVersion_IsRefused()
		{
			var store = new ProjectPackageDataStore(Path.Combine(Folder, "new"));
			store.DataModelStore.UpdateValue(new ProjectDataModel { Inventory = new InventoryDataModel() });
			var document = XDocument.Load(store.DataModelStore.FilePath);
			// 40 is above the current version 34, so the store has no conversion for it.
			document.Root.SetAttributeValue("Version", "40");
			document.Save(store.DataModelStore.FilePath);

			// ThrowsAny passes for any exception type, so the test does not depend on which
			// exception the store raises.
			Assert.ThrowsAny<Exception>(() => store.DataModelStore.GetValue());
		}
	}

	/// <summary>
	/// The services a program's shell context gives its document contexts.
	/// </summary>
	[Obfuscation(Exclude = true)]
	[Parent(typeof(IRootContext))]
	public interface IDocumentTestShellContext : IAppFrameworkContext, IHierarchicalContext
	{
		[Implementation(typeof(DummyProgressManager))]
		IProgressManager ProgressManager { get; }
	}

	public class ProjectDocumentTests : PackageTestBase
	{
		/// <summary>
		/// Each call builds its own standalone context manager, so two calls give two independent
		/// documents; the mocked services are registered on the shell before the document context
		/// is created as its child.
		/// </summary>
		private static IHierarchicalContext CreateDocumentContext()
		{
			var shell = ContextManager.CreateStandaloneManager().PromoteDefault<IDocumentTestShellContext>();
			// Asset acquisition and material files come from the layers above the data model.
			shell.RegisterService(Mock.Of<IProjectAssetAcquisitionManager>());
			shell.RegisterService(Mock.Of<IMaterialFileOperator>());
			return shell.CreateChildContext<IDataModelDocumentContext>();
		}

		[Fact]
		public void ProjectSavedThroughTheDocument_OpensWithItsContentAndCurrents()
		{
			var documentContext = CreateDocumentContext();
			var document = documentContext.Get<IProjectDocument>();
			var provider = documentContext.Get<IUndoRedoDataProvider>();
			var undoRedo = documentContext.Get<IUndoRedoManager>();

			var project = new ProjectDataModel { Name = "Showroom", Inventory = new InventoryDataModel() };
			var material = RedPlastic();
			project.Inventory.AddMaterial(material);
			var world = new WorldDataModel { Name = "World" };
			world.AddCamera(new CameraDataModel { Name = "Front" });
			var side = new CameraDataModel { Name = "Side", Position = Matrix34.Translation(new Float3(4, 1, 0)) };
			world.AddCamera(side);
			var modelSet = new ModelSetDataModel { Name = "Cars" };
			modelSet.AddModel(new ModelInstanceDataModel { Name = "Coupe" });
			world.AddModelSet(modelSet);
			project.AddWorld(world);
			document.Initialize(project);
			var view = documentContext.CreateChildContext<IDataModelViewContext>();
			var currents = view.Get<IProjectCurrents>();
			currents.CurrentCamera = side;
			// Renaming through the undo manager marks the document modified, so the IsModified
			// assert after saving shows that saving resets it.
			undoRedo.ChangeProperty(material, "Name", "Blue plastic");
			var events = "";
			// Each handler appends its event name, so the final string records the order the
			// document raised them across the save and the load.
			document.Saved += (sender, e) => events += "saved ";
			document.ShuttingDown += (sender, e) => events += "shutting down ";
			document.Initialized += (sender, e) => events += "initialized";

			string file = Path.Combine(Folder, "Showroom.svpj");
			document.SaveProjectFile(currents, file, false);
			Assert.Equal(file, document.Filename);
			Assert.False(undoRedo.IsModified);
			// The current camera is moved away from Side before loading, so the asserts after the
			// load prove the current camera came from the file and not from the live state.
			currents.CurrentCamera = world.Cameras.First();
			document.LoadProjectFile(file, false);

			// The save raises Saved, and the load shuts the open project down before it
			// initializes the one read from the file.
			Assert.Equal("saved shutting down initialized", events);
			var opened = provider.Project;
			// The load builds new objects, so the provider's project is a different instance with
			// the same GUID.
			Assert.NotSame(project, opened);
			Assert.Equal(project.Guid, opened.Guid);
			Assert.Equal("Blue plastic", opened.Inventory.Materials.Single().Name);
			Assert.Equal("Coupe", opened.Worlds.Single().ModelSets.Single().Models.Single().Name);
			Assert.Equal(4f, currents.CurrentCamera.Position.d.X);
			Assert.Same(opened.Worlds.Single().Cameras.Single(c => c.Name == "Side"), currents.CurrentCamera);
			Assert.True(document.FilenameConfirmed);
		}

		[Fact]
		public void RenderDataOfTheCurrentCamera_OpensInAnotherDocument()
		{
			var documentContext = CreateDocumentContext();
			var project = new ProjectDataModel { Name = "Showroom", Inventory = new InventoryDataModel() };
			var world = new WorldDataModel { Name = "World" };
			world.AddCamera(new CameraDataModel { Name = "Front" });
			var side = new CameraDataModel { Name = "Side" };
			world.AddCamera(side);
			world.AddScene(new SceneDataModel { Name = "Studio" });
			world.AddModelSet(new ModelSetDataModel { Name = "Cars" });
			project.AddWorld(world);
			documentContext.Get<IProjectDocument>().Initialize(project);
			var currents = documentContext.CreateChildContext<IDataModelViewContext>().Get<IProjectCurrents>();
			currents.CurrentCamera = side;
			string folder = Path.Combine(Folder, "RenderJob");

			// Only the Side camera's GUID is passed, and the reopened world holds exactly one
			// camera, Side, so the list restricts which cameras are written.
			documentContext.Get<IProjectDocument>().SaveUnpackagedProjectData(currents, folder, true, new[] { side.Guid }, null, null, null, false);
			// A second, separate document opens the folder, as another process would.
			var renderContext = CreateDocumentContext();
			renderContext.Get<IProjectDocument>().LoadUnpackagedProjectData(folder);

			var camera = renderContext.Get<IUndoRedoDataProvider>().Project.Worlds.Single().Cameras.Single();
			Assert.Equal("Side", camera.Name);
			// The current camera of a new view in the render document is the Side camera read from
			// the folder.
			Assert.Same(camera, renderContext.CreateChildContext<IDataModelViewContext>().Get<IProjectCurrents>().CurrentCamera);
		}

		[Fact]
		public void FileThatDoesNotOpen_LeavesTheOpenProject()
		{
			var documentContext = CreateDocumentContext();
			var document = documentContext.Get<IProjectDocument>();
			var project = new ProjectDataModel { Name = "Kept", Inventory = new InventoryDataModel() };
			document.Initialize(project);
			string file = Path.Combine(Folder, "Broken.svpj");
			// The zip holds a Project.xml cut off inside an attribute, so opening it fails while
			// parsing the XML.
			using (var zip = ZipFile.Open(file, ZipArchiveMode.Create))
			using (var writer = new StreamWriter(zip.CreateEntry("Project.xml").Open()))
			{
				writer.Write("<ProjectDocument Version=");
			}

			Assert.ThrowsAny<Exception>(() => document.LoadProjectFile(file, false));
			// LoadFailed is called after the exception; afterwards the previous project is still
			// in the provider and initialized, and Filename stays null because that project was
			// never saved.
			document.LoadFailed();

			Assert.Same(project, documentContext.Get<IUndoRedoDataProvider>().Project);
			Assert.True(document.IsInitialized);
			Assert.Null(document.Filename);
		}
	}

	public class MaterialAndCameraPackageTests : PackageTestBase
	{
		[Fact]
		public void MaterialPackage_OpensWithTheSameMaterial()
		{
			// The material package round trip keeps the GUID, the name and the plastic colour.
			var store = new MaterialPackageDataStore(Path.Combine(Folder, "material"));
			var material = RedPlastic();
			store.DataModelStore.UpdateValue(material);
			var loadSave = new MaterialPackageLoadSave(Temp);
			string file = Path.Combine(Folder, "Red plastic.svap");
			loadSave.Save(file, store, Progress, null);

			var opened = loadSave.Load(file, Progress).DataModelStore.GetValue();

			Assert.Equal(material.Guid, opened.Guid);
			Assert.Equal("Red plastic", opened.Name);
			Assert.Equal(0.1f, Assert.IsType<PlasticMaterial>(opened.Material).DiffuseColor.G);
		}

		[Fact]
		public void CameraPackage_OpensWithTheSameCamera()
		{
			// The camera package round trip keeps the name and the translation of the position.
			var store = new CameraPackageDataStore(Path.Combine(Folder, "camera"));
			var camera = new CameraDataModel { Name = "Side", Position = Matrix34.Translation(new Float3(4, 1, 0)) };
			store.DataModelStore.UpdateValue(camera);
			var loadSave = new CameraPackageLoadSave(Temp);
			string file = Path.Combine(Folder, "Side.svcm");
			loadSave.Save(file, store, Progress, null);

			var opened = loadSave.Load(file, Progress).DataModelStore.GetValue();

			Assert.Equal("Side", opened.Name);
			Assert.Equal(4f, opened.Position.d.X);
		}
	}

	public class UndoRedoTests : PackageTestBase
	{
		/// <summary>
		/// The provider holds the project and the temp manager; the changes object is passed in so
		/// a test can subscribe to its events before the manager is built.
		/// </summary>
		private UndoRedoManager ManagerFor(ProjectDataModel project, UndoRedoChanges changes)
		{
			var provider = new UndoRedoDataProvider(Temp) { Project = project };
			return new UndoRedoManager(provider, changes);
		}

		[Fact]
		public void PropertyChange_IsUndoneAndRedone()
		{
			var project = new ProjectDataModel { Inventory = new InventoryDataModel() };
			var material = RedPlasticIn(project);
			var changes = new UndoRedoChanges();
			var raised = 0;
			// Counts every PropertyChanged the changes object raises; the change, the undo and the
			// redo each raise one, which gives 3.
			changes.PropertyChanged += (sender, e) => raised++;
			var manager = ManagerFor(project, changes);

			manager.ChangeProperty(material, "Name", "Blue plastic");
			Assert.Equal("Blue plastic", material.Name);
			// IsModified is true after the change and false again once Undo returns to the
			// unchanged state.
			Assert.True(manager.IsModified);

			manager.Undo();
			Assert.Equal("Red plastic", material.Name);
			Assert.False(manager.IsModified);
			Assert.True(manager.CanRedo());

			manager.Redo();
			Assert.Equal("Blue plastic", material.Name);
			Assert.Equal(3, raised);
		}

		[Fact]
		public void AddedReference_IsRemovedByUndo()
		{
			var project = new ProjectDataModel { Inventory = new InventoryDataModel() };
			var modelSet = new ModelSetDataModel();
			var manager = ManagerFor(project, new UndoRedoChanges());

			// The reference is added by the collection's property name, "Models"; undo removes it
			// and redo puts it back.
			manager.AddReference(modelSet, "Models", new ModelInstanceDataModel { Name = "Coupe" });
			Assert.Equal("Coupe", modelSet.Models.Single().Name);

			manager.Undo();
			Assert.Empty(modelSet.Models);

			manager.Redo();
			Assert.Single(modelSet.Models);
		}

		[Fact]
		public void UndoWithNothingDone_Throws()
		{
			var manager = ManagerFor(new ProjectDataModel { Inventory = new InventoryDataModel() }, new UndoRedoChanges());

			// With no recorded change Undo throws ApplicationException itself rather than doing
			// nothing.
			Assert.Throws<ApplicationException>(() => manager.Undo());
		}

		private static InventoryMaterialDataModel RedPlasticIn(ProjectDataModel project)
		{
			var material = new InventoryMaterialDataModel { Name = "Red plastic", Material = new PlasticMaterial() };
			project.Inventory.AddMaterial(material);
			return material;
		}
	}

	public class HotKeyMigrationTests
	{
		[Fact]
		public void OldHotKeyProfile_GainsTheManipulationCommands()
		{
			// A version 30 profile with one command, ViewFront, bound to R.
			var profile = new XDocument(new XElement("ArrayOfHotKeyProfileLicenseSet", new XAttribute("Version", "30"),
				new XElement("HotKeyProfile",
					new XElement("HotKeyCommandData", new XElement("category", "View"), new XElement("CommandIdentifier", "ViewFront"), new XElement("Keys", "R")))));
			var input = new MemoryStream();
			profile.Save(input);
			var output = new MemoryStream();

			// Converts to the current version, which writes "33"; the manipulation commands are
			// added with default keys G, R and E.
			new HotKeyVersioningManager().Convert(input, output, 30f, HotKeyVersioningManager.CurrentVersion);

			var upgraded = XDocument.Load(output);
			Assert.Equal("33", upgraded.Root.Attribute("Version").Value);
			var commands = upgraded.Descendants("HotKeyCommandData").ToDictionary(c => c.Element("CommandIdentifier").Value, c => c.Element("Keys").Value);
			// G and E were free in this profile, so Move and Scale keep their default keys.
			Assert.Equal("G", commands["ManipulationMoveSelection"]);
			// R is taken by another command, so Rotate gets no key.
			Assert.Equal("", commands["ManipulationRotateSelection"]);
			Assert.Equal("E", commands["ManipulationScaleSelection"]);
		}
	}

	public class ProjectXmlTests
	{
		[Fact]
		public void EmptySubtree_OpensAgain()
		{
			// XmlSerializer round trip of an empty subtree; the root node comes back null, not as
			// an empty node.
			var serializer = new System.Xml.Serialization.XmlSerializer(typeof(Daldarix.Common.Project.Types.ProjectSubtree));
			var xml = new StringWriter();
			serializer.Serialize(xml, new Daldarix.Common.Project.Types.ProjectSubtree());

			var subtree = (Daldarix.Common.Project.Types.ProjectSubtree)serializer.Deserialize(new StringReader(xml.ToString()));

			Assert.Null(subtree.RootNode);
		}

		[Fact]
		public void SequenceSavedUnderACommaCulture_OpensWithTheSameTimes()
		{
			var sequence = new Daldarix.Common.Project.Animation.GuidSequenceAnimationData();
			Guid first = Guid.NewGuid(), second = Guid.NewGuid();
			// Both times have a fractional part, so serializing under de-DE would give a comma if
			// the culture leaked into the XML, and reading that under en-US would then give wrong
			// keys.
			sequence.AddKey(0.5f, first);
			sequence.AddKey(1.25f, second);
			var serializer = new System.Xml.Serialization.XmlSerializer(typeof(Daldarix.Common.Project.Animation.GuidSequenceAnimationData));
			var xml = new StringWriter();
			CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
			try
			{
				// The culture is changed between writing and reading so that both must be
				// culture-independent; the finally block restores the thread's culture.
				System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
				serializer.Serialize(xml, sequence);
				System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
				sequence = (Daldarix.Common.Project.Animation.GuidSequenceAnimationData)serializer.Deserialize(new StringReader(xml.ToString()));
			}
			finally
			{
				System.Threading.Thread.CurrentThread.CurrentCulture = culture;
			}

			Assert.Equal(new[] { 0.5f, 1.25f }, sequence.GetAllKeys());
			// The value at 1.25 must be the second GUID, showing keys and values stay paired after
			// the round trip.
			Assert.Equal(second, sequence.GetValue(1.25f));
		}
	}
}
