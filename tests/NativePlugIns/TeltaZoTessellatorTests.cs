/*
 * Checks that the NURBS tessellator manager, pointed at the build's plug-ins folder through a
 * mocked path provider, registers the TeltaZo tessellator on build-up. It then throws
 * DllNotFoundException when asked to tessellate a single surface. The plug-in store is also
 * queried directly, to confirm this is the only tessellator in that folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.Import.Manage;
using Daldarix.Common.Interfaces.Forms;
using Daldarix.Common.Interfaces.Plugins;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.PlugIns;
using Daldarix.Exchange.Scene;
using Daldarix.Exchange.Scene.Types;
using Daldarix.Exchange.Tessellation.Interfaces;
using Daldarix.Exchange.Tessellation.Types;
using Daldarix.Tests.PlugIns;
using Moq;
using Xunit;

namespace Daldarix.Tests.NativePlugIns
{
	public class TeltaZoTessellatorTests
	{
		[Fact]
		public void TheTessellatorIsFoundAsAPlugInAndWithoutSMLibTessellatesNothing()
		{
			// The import's tessellator manager loads the plug-ins folder's tessellators at build-up; the
			// TeltaZo tessellator's native SMLib/TSLib half is absent, so a tessellation fails there.
			var paths = new Mock<IPluginPathProvider>();
			paths.Setup(p => p.PluginPath).Returns(PlugInStoreTests.BuildPlugInsFolder);
			var manager = new NurbsSurfaceDataTessellatorManager(paths.Object, Mock.Of<IUserWarnings>());
			var surfaces = new Dictionary<SceneNodeId, IList<NurbsSurfaceData>>
			{
				{ new SceneNodeId(new Uri("file:///part.igs"), null), new List<NurbsSurfaceData> { new NurbsSurfaceData(2, 2, 1, 1) } }
			};

			manager.OnBuiltUp(null);
			var found = PlugInStore.FindPlugIns(typeof(INurbsSurfaceDataTessellator), PlugInStoreTests.BuildPlugInsFolder).Select(t => t.FriendlyName);
			var error = Assert.Throws<DllNotFoundException>(() => manager.Tessellate(surfaces, new MeshRefinementData(), "part", new DummyProgressState()));

			Assert.Equal(new[] { "TeltaZo Tessellator" }, found);
			// Registration and tessellation are separate: the tessellator counts as registered
			// even though the tessellation call failed.
			Assert.True(manager.HasRegisteredTessellators);
			// Only a phrase of the message is matched, so the wording around it may change.
			Assert.Contains("nothing is tessellated", error.Message);
		}
	}
}
