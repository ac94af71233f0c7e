using System.IO;
using System.Xml.Serialization;
using Daldarix.Cloud.Common;
using Daldarix.Common.Interfaces.Framework;
using Xunit;

namespace Daldarix.Tests.Cloud
{
	/// <summary>
	/// The rendering options store the chosen render passes in the profile's render definition,
	/// and the profiles are written with the XML serializer.
	/// </summary>
	public class RenderDefinitionTests
	{
		[Fact]
		public void RenderPassesOfTheOptionsSurviveTheProfileFile()
		{
			var definition = new RenderDefinition
			{
				Command = new SingleFrameRenderDefinitionCommand(),
				RenderPassesOptions = RenderLayers.Beauty | RenderLayers.Albedo | RenderLayers.Emission
			};
			var serializer = new XmlSerializer(typeof(RenderDefinition));
			var stream = new MemoryStream();

			serializer.Serialize(stream, definition);
			stream.Position = 0;
			var read = (RenderDefinition)serializer.Deserialize(stream);

			Assert.Equal(RenderLayers.Beauty | RenderLayers.Albedo | RenderLayers.Emission, read.RenderPassesOptions);
		}
	}
}
