using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.PlugIns;
using Daldarix.Exchange.PluginHost;
using Daldarix.Exchange.Scene.Interfaces;
using Xunit;

namespace Daldarix.Tests.Import
{
	public class PluginHostTests : IDisposable
	{
		private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "pluginhost-" + Guid.NewGuid().ToString("N"))).FullName;

		public void Dispose()
		{
			Directory.Delete(_dir, true);
		}

		[Fact]
		public void Host_ServesItsAdminServiceUntilItsParentEnds()
		{
			var host = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VelroRo.Exchange.PluginHost.exe");
			using (var parent = Process.Start(new ProcessStartInfo("sleep", "3") { UseShellExecute = false }))
			using (var process = Process.Start(new ProcessStartInfo("mono", "\"" + host + "\" --parentPID " + parent.Id) { UseShellExecute = false }))
			{
				Assert.True(process.WaitForExit(60000));

				var log = File.ReadAllText(Path.Combine(LogManager.LogDirectory, "sleep - PluginHost." + process.Id + ".log"));
				Assert.Contains("Admin Service running on net.pipe://localhost/BSPluginHost" + process.Id + "/AdminService", log);
				Assert.Contains("Parent process has teminated", log);
			}
		}

		[Fact]
		public void AdminService_LoadsAnImporterAndServesItUnderItsTypeName()
		{
			// An empty plug-ins folder clears what other tests left in the store.
			PlugInStore.FindPlugIns(typeof(ISceneImporter), _dir);
			var admin = new AdminService();

			Assert.True(admin.LoadPlugin(Path.Combine(PlugIns.PlugInStoreTests.BuildPlugInsFolder, "Daldarix.Importers.ObjImporter.plugin", "Daldarix.Importers.ObjImporter.bplugin")));
			var served = Assert.Single(admin.GetAvailablePlugins());

			Assert.Equal("OBJ Importer", served.Value);
			Assert.Equal("net.pipe://localhost/BSPluginHost" + Process.GetCurrentProcess().Id + "/ImporterServices/ObjImporter", served.Key.ToString());
			Assert.False(admin.LoadPlugin(Path.Combine(_dir, "missing.bplugin")));
		}
	}
}
