using System.IO;
using Daldarix.Common.Interfaces;
using Daldarix.Common.PlugIns;
using Daldarix.Tests.PlugIns;
using Xunit;

namespace Daldarix.Tests.Hdrls
{
	public class HdrLightStudioTests
	{
		[Fact]
		public void WithoutTheProgramThePlugInIsRefusedAndNoHdrEditorIsOffered()
		{
			// HDR Light Studio is not installed here (no HDRLS_HOME_V4/V5 folder holding its connection
			// library), so PlugInStore refuses the plug-in before loading it, and the environment's
			// HDR editing finds no editor to connect through.
			var plugin = Path.Combine(PlugInStoreTests.BuildPlugInsFolder, "Daldarix.Plugin.Hdrls.plugin", "Daldarix.Plugin.Hdrls.bplugin");

			var found = PlugInStore.FindPlugIns(typeof(IHdrEditor), PlugInStoreTests.BuildPlugInsFolder);

			Assert.True(File.Exists(plugin));
			Assert.Empty(found);
			Assert.False(HDREditorPluginLoader.CanCreateHdrEditor);
			Assert.Null(HDREditorPluginLoader.CreateHdrEditor());
		}
	}
}
