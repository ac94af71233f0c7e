/*
 * Holds the render definition and the Neuray device configuration, and both can be read and
 * replaced.
 */
namespace Daldarix.Rendering.RenderExecutors.Manage
{
	using Daldarix.Cloud.Common;
	using Daldarix.Common.Interfaces.Neuray;

	[global::System.Reflection.Obfuscation(Exclude=true)]
    public interface IRenderDefinitionProvider
	{
		RenderDefinition RenderDefinition { get; set; }

		INeurayDeviceConfiguration DeviceConfiguration { get; set; }  
	}
}
