/*
 * Tests plug-in discovery. PlugInStore.FindPlugIns takes a contract type and a folder and returns
 * entries with FriendlyName, Path, Type, CanBeLoaded and CreateInstance, while GetFirst and
 * Available ask without a folder. Two tests read the plug-ins folder laid out beside the test
 * binaries; the other two copy built plug-in files into a temporary folder under new folder and
 * file names, to show which layouts discovery accepts. Dispose deletes that temporary folder only
 * if a test created it.
 */
using System;
using System.IO;
using System.Linq;
using Daldarix.Common.PlugIns;
using Daldarix.Exchange.Imaging.Interfaces;
using Daldarix.Exchange.Scene.Interfaces;
using Xunit;

namespace Daldarix.Tests.PlugIns
{
	public class PlugInStoreTests : IDisposable
	{
		/// <summary>
		/// The plug-ins folder the build lays out beside the tests (PlugIns.targets).
		/// </summary>
		internal static readonly string BuildPlugInsFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugins");

		/// <summary>
		/// Only created by Copy, which is why Dispose checks that it exists.
		/// </summary>
		private readonly string _dir = Path.Combine(Path.GetTempPath(), "plugins-" + Guid.NewGuid().ToString("N"));

		public void Dispose()
		{
			if (Directory.Exists(_dir))
				Directory.Delete(_dir, true);
		}

		[Fact]
		public void FindPlugIns_InBuildFolder_FindsEveryPlugInByItsContract()
		{
			// Names are sorted so the expected arrays do not depend on discovery order; duplicates
			// stay, as two importer entries share a name.
			var images = PlugInStore.FindPlugIns(typeof(IImagePlugin), BuildPlugInsFolder).Select(t => t.FriendlyName).OrderBy(n => n);
			var exporters = PlugInStore.FindPlugIns(typeof(ISceneExporter), BuildPlugInsFolder).Select(t => t.FriendlyName).OrderBy(n => n);
			var importers = PlugInStore.FindPlugIns(typeof(ISceneImporter), BuildPlugInsFolder).Select(t => t.FriendlyName).OrderBy(n => n);

			Assert.Equal(new[] { "Radiance Image PlugIn", "SGI RGB Image PlugIn", "Targa Image PlugIn" }, images);
			Assert.Equal(new[] { "Autodesk FBX Exporter", "GLTF Exporter", "OBJ Exporter" }, exporters);
			Assert.Equal(new[] { "Autodesk FBX Importer", "OBJ Importer", "SimLab Importers", "SimLab Importers", "Spatial Importer", "Spatial Importer (poly-only)" }, importers);
		}

		[Fact]
		public void CreateInstance_GetFirst_Available_GiveWorkingPlugIns()
		{
			var targa = PlugInStore.FindPlugIns(typeof(IImagePlugin), BuildPlugInsFolder).Single(t => t.FriendlyName == "Targa Image PlugIn");

			// CreateInstance gives a working plug-in whose file patterns include "*.tga".
			var plugin = targa.CreateInstance<IImagePlugin>();
			var importer = PlugInStore.GetFirst<ISceneImporter>();

			Assert.True(targa.CanBeLoaded);
			Assert.Equal(Path.Combine(BuildPlugInsFolder, "Daldarix.Imaging.Targa.plugin", "Daldarix.Imaging.Targa.bplugin"), targa.Path);
			Assert.Contains("*.tga", plugin.ImagePluginInfo.LoadFileTypeDescriptionToFilePatternListDictionary.Values.SelectMany(p => p));
			Assert.NotNull(importer);
			// GetFirst must return an instance of the first importer type found when no folder is
			// given.
			Assert.Equal(PlugInStore.FindPlugIns(typeof(ISceneImporter), null).First().Type.FullName, importer.GetType().FullName);
			Assert.True(PlugInStore.Available<ISceneExporter>());
			// No plug-in implements IServiceProvider, so Available is false.
			Assert.False(PlugInStore.Available<IServiceProvider>());
		}

		[Fact]
		public void FindPlugIns_SearchesBpluginsThenFolderDll_OnlyInPlugInFolders()
		{
			// A .bplugin in a ".plugin" folder, a folder-named dll in a ".plugin" folder without
			// .bplugin files, and a .bplugin in a folder whose name does not end in ".plugin".
			Copy("Daldarix.Imaging.Targa", "Targa.plugin", "Targa.bplugin");
			// The second layout renames the .bplugin file to the folder name without ".plugin"
			// plus ".dll"; the third folder lacks the ".plugin" ending, so only two names are
			// found.
			Copy("Daldarix.Imaging.SgiRgb", "Daldarix.Imaging.SgiRgb.plugin", "Daldarix.Imaging.SgiRgb.dll");
			Copy("Daldarix.Imaging.Radiance", "Radiance", "Radiance.bplugin");

			var found = PlugInStore.FindPlugIns(typeof(IImagePlugin), _dir).Select(t => t.FriendlyName).OrderBy(n => n);

			Assert.Equal(new[] { "SGI RGB Image PlugIn", "Targa Image PlugIn" }, found);
		}

		[Fact]
		public void FindPlugIns_InAFolderGivenRelativeToTheWorkingFolder_FindsItsPlugIns()
		{
			Copy("Daldarix.Imaging.Targa", "Targa.plugin", "Targa.bplugin");
			// The working folder is process-wide, so it is restored in finally even if the
			// assertion fails.
			var workingFolder = Environment.CurrentDirectory;
			Environment.CurrentDirectory = Path.GetDirectoryName(_dir);
			try
			{
				// Only the folder's bare name is passed, so it is resolved against the working
				// folder set just above.
				var found = PlugInStore.FindPlugIns(typeof(IImagePlugin), Path.GetFileName(_dir)).Select(t => t.FriendlyName);

				Assert.Equal(new[] { "Targa Image PlugIn" }, found);
			}
			finally
			{
				Environment.CurrentDirectory = workingFolder;
			}
		}

		/// <summary>
		/// Copies the built .bplugin file of assembly, found under BuildPlugInsFolder in the folder
		/// assembly + ".plugin", into _dir/folder under fileName; Directory.CreateDirectory also
		/// creates _dir on first use.
		/// </summary>
		private void Copy(string assembly, string folder, string fileName)
		{
			var target = Path.Combine(_dir, folder);
			Directory.CreateDirectory(target);
			File.Copy(Path.Combine(BuildPlugInsFolder, assembly + ".plugin", assembly + ".bplugin"), Path.Combine(target, fileName));
		}
	}
}
