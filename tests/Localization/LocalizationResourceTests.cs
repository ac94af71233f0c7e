/*
 * Checks that the two resource classes return their stored texts, including a material label whose
 * text equals its own member name.
 */
using Daldarix.LocalizationResources.MaterialResources;
using Daldarix.LocalizationResources.UICommandResources;
using Xunit;

namespace Daldarix.Tests.Localization
{
	public class LocalizationResourceTests
	{
		[Fact]
		public void ResourceClassesReturnTheirEmbeddedTexts()
		{
			Assert.Equal("Output Settings & Render", UICommandResource.RenderCommands_Save_Render_Command);
			Assert.Equal("GMV_Diffusion_Label", MaterialResource.GMV_Diffusion_Label);
		}
	}
}
