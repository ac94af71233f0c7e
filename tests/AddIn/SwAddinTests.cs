/*
 * Drives SwAddin against the in-process HostApplication. Each test connects the add-in to the
 * host, then clicks its command items or calls its registration functions, and checks what
 * results. VisExe is pointed at a shell script in a per-instance temporary folder. The script
 * records its launch arguments in a sibling ".args" file, which ArgumentsOf polls for, so start-up
 * arguments can be asserted without the real application. xUnit creates a new instance for every
 * test, so the folder, host and add-in fields are fresh each time, and Dispose deletes the folder
 * afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using CadHost;
using Daldarix.SYLERIXPlugin;
using Microsoft.Win32;
using SolidWorks.Interop.swconst;
using Xunit;

namespace Daldarix.Tests.AddIn
{
	public class SwAddinTests : IDisposable
	{
		/// <summary>
		/// A GUID in the folder name keeps instances that run side by side from sharing script and
		/// argument files.
		/// </summary>
		private readonly string _dir = Path.Combine(Path.GetTempPath(), "SwAddinTests." + Guid.NewGuid().ToString("N"));
		private readonly HostApplication _host = new HostApplication();
		private readonly SwAddin _addin = new SwAddin();

		public SwAddinTests()
		{
			Directory.CreateDirectory(_dir);
		}

		public void Dispose()
		{
			Directory.Delete(_dir, true);
		}

		/// <summary>
		/// The application the add-in starts: a script that writes the arguments it was given, one a line.
		/// </summary>
		private string FakeApplication()
		{
			string exe = Path.Combine(_dir, "App.exe");
			// printf with '%s\n' writes each argument on its own line exactly as passed, spaces
			// included, into the script path plus ".args". This only works where a shell honours
			// the #! line.
			File.WriteAllText(exe, "#!/bin/sh\nprintf '%s\\n' \"$@\" > \"$0.args\"\n");
			// The script has to be executable before the add-in can start it, so the test waits
			// for chmod to finish before returning.
			Process.Start(new ProcessStartInfo("chmod", "+x \"" + exe + "\"") { UseShellExecute = false }).WaitForExit();
			return exe;
		}

		private static string[] ArgumentsOf(string exe)
		{
			string args = exe + ".args";
			// The application is started without waiting, so this polls up to 100 times at 100 ms,
			// about 10 s, for the file to appear. If the file never appears, ReadAllLines throws
			// and the test fails.
			for (int i = 0; i < 100 && !File.Exists(args); i++)
				System.Threading.Thread.Sleep(100);
			// The extra pause after the file appears gives the script time to finish writing
			// before the lines are read.
			System.Threading.Thread.Sleep(100);
			return File.ReadAllLines(args);
		}

		private static string Settings(string name)
		{
			// Import settings files are looked up in the ImportSettings folder next to the add-in
			// assembly.
			return Path.Combine(SwAddin.AssemblyDirectory, "ImportSettings", name);
		}

		[Fact]
		public void ConnectAddsTheCommandGroupAndTabs_DisconnectRemovesTheGroup_AndReconnectKeepsTheTabs()
		{
			Assert.True(_addin.ConnectToSW(_host, 7));

			HostCommandGroup group = _host.CommandManager.Groups[SwAddin.mainCmdGroupID];
			Assert.True(group.Active && group.HasMenu && group.HasToolbar);
			// Items are compared in Position order, and the null entries are items that have no
			// callback function.
			Assert.Equal(new[] { "PushFast", null, "PushAnimation", "PushUpdate", null, "SaveForLater" },
				group.Items.OrderBy(item => item.Position).Select(item => item.CallbackFunction));
			Assert.Equal(new[] { (int)swDocumentTypes_e.swDocASSEMBLY, (int)swDocumentTypes_e.swDocPART }, _host.CommandManager.Tabs.Select(tab => tab.DocumentType));
			// Items whose UserID is -1 are left out. Each tab's single box must hold exactly the
			// remaining command IDs, in any order.
			int[] buttons = group.Items.Where(item => item.UserID != -1).Select(item => item.CommandID).ToArray();
			Assert.All(_host.CommandManager.Tabs, tab => Assert.Equal(buttons.OrderBy(id => id), tab.Boxes.Single().CommandIDs.OrderBy(id => id)));

			// After the group is removed the add-in releases the host as a COM object, which the stand-in is not.
			Assert.Throws<ArgumentException>(() => _addin.DisconnectFromSW());
			Assert.Empty(_host.CommandManager.Groups);

			// The host remembers the group's buttons, so the tabs it kept are used again.
			var tabs = _host.CommandManager.Tabs.ToList();
			// A second add-in with another cookie connects to the same host. The tab list must
			// still equal the earlier one, so no tab is added twice.
			Assert.True(new SwAddin().ConnectToSW(_host, 8));
			Assert.Equal(tabs, _host.CommandManager.Tabs);
			Assert.Single(_host.CommandManager.Groups);
		}

		[Fact]
		public void PushFast_SavesACopyToTempAndStartsTheApplicationWithAppearanceSettings()
		{
			_addin.ConnectToSW(_host, 1);
			string path = Path.Combine(_dir, "Bracket.SLDPRT");
			var part = new HostDocument(swDocumentTypes_e.swDocPART, "Bracket.SLDPRT", path, "bracket");
			_host.Open(part);
			_addin.VisExe = FakeApplication();

			Assert.True(_host.Click(SwAddin.mainItemID1));

			// The copy is written to the system temporary folder, with "_VISUALIZE" inserted
			// before the extension.
			string copy = Path.Combine(Path.GetTempPath(), "Bracket_VISUALIZE.SLDPRT");
			Assert.Equal(new[] { copy, "--suppress_import_dialog", "--override_import_settings_xml", Settings("AppearanceImportSettings.xml") }, ArgumentsOf(_addin.VisExe));
			Assert.Equal("bracket", File.ReadAllText(copy));
			// Saving the copy does not change the path the document reports.
			Assert.Equal(path, part.GetPathName());
			Assert.True(File.Exists(Settings("AppearanceImportSettings.xml")));

			_host.Close(part);
			Assert.Throws<ArgumentException>(() => _addin.DisconnectFromSW());
			// Once the part is closed and the disconnect call has run, the temporary copy no
			// longer exists.
			Assert.False(File.Exists(copy));
		}

		[Fact]
		public void PushAnimation_SavesInPlaceAndStartsTheApplicationOnce_UpdateOnlyForAChangedMonitoredDocument()
		{
			_addin.ConnectToSW(_host, 1);
			var assembly = new HostDocument(swDocumentTypes_e.swDocASSEMBLY, "Robot.SLDASM", Path.Combine(_dir, "Robot.SLDASM"), "robot");
			_host.Open(assembly);
			_addin.VisExe = FakeApplication();
			// Before any animation push, clicking the update item gives false.
			Assert.False(_host.Click(SwAddin.mainItemID4));

			Assert.True(_host.Click(SwAddin.mainItemID3));

			// Unlike PushFast, this starts the application on the document's own file and with the
			// live-update settings file.
			Assert.Equal(new[] { assembly.GetPathName(), "--suppress_import_dialog", "--override_import_settings_xml", Settings("LiveUpdateImportSettings.xml") }, ArgumentsOf(_addin.VisExe));
			Assert.Equal("robot", File.ReadAllText(assembly.GetPathName()));
			// The full rebuild returns the model from its animated pose.
			Assert.Equal(new[] { 70119 }, _host.CommandsRun);
			Assert.False(_host.Click(SwAddin.mainItemID4));

			// A change enables the update, which saves again without a second start.
			File.Delete(_addin.VisExe + ".args");
			assembly.Data = "robot, moved";
			assembly.Modified = true;
			Assert.True(_host.Click(SwAddin.mainItemID4));
			Assert.Equal("robot, moved", File.ReadAllText(assembly.GetPathName()));
			// The update save clears the document's Modified flag.
			Assert.False(assembly.Modified);
			// The wait gives a second start time to write its file before its absence is asserted.
			System.Threading.Thread.Sleep(500);
			Assert.False(File.Exists(_addin.VisExe + ".args"));
		}

		[Fact]
		public void RegisterFunctionWritesTheHostsAddInKeys_UnregisterFunctionDeletesThem()
		{
			// Both registry key names end in the add-in type's GUID in braces. The add-in key
			// lives under LocalMachine and the startup key under CurrentUser.
			string guid = "{" + typeof(SwAddin).GUID + "}";
			string addinKey = @"SOFTWARE\SolidWorks\SOLIDWORKS 2020\Addins\" + guid;
			string startupKey = @"Software\SolidWorks\AddInsStartup\" + guid;

			SwAddin.RegisterFunction(typeof(SwAddin));

			using (var key = Registry.LocalMachine.OpenSubKey(addinKey))
			{
				Assert.Equal("SOLIDWORKS Visualize", key.GetValue("Title"));
				Assert.Equal("Transfer designs directly to SOLIDWORKS Visualize", key.GetValue("Description"));
			}
			using (var key = Registry.CurrentUser.OpenSubKey(startupKey))
				Assert.Equal(1, key.GetValue(null));

			SwAddin.UnregisterFunction(typeof(SwAddin));

			// After unregistering, both keys are gone, not just emptied.
			Assert.Null(Registry.LocalMachine.OpenSubKey(addinKey));
			Assert.Null(Registry.CurrentUser.OpenSubKey(startupKey));
		}
	}
}
