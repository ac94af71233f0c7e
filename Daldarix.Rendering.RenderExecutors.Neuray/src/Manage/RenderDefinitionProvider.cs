/*
 * Holds a settable render definition and device configuration, both created with defaults so they
 * start non-null.
 */
using Daldarix.Cloud.Common;
using Daldarix.Common.Interfaces.Neuray;

namespace Daldarix.Rendering.RenderExecutors.Manage
{
	public class RenderDefinitionProvider : IRenderDefinitionProvider
	{
		public RenderDefinition RenderDefinition { get; set; }
		public INeurayDeviceConfiguration DeviceConfiguration { get; set; }

		public RenderDefinitionProvider()
		{
			RenderDefinition = new RenderDefinition();
			DeviceConfiguration = new NeurayDeviceConfiguration();
		}
	}
}
