/*
 * Checks how FileSupportInfo collects named extension patterns, merges them with Assimilate,
 * matches paths by extension ignoring case, refuses additions once locked, and builds file dialog
 * filter strings.
 */
using System;
using Daldarix.Common.Base.Types;
using Xunit;

namespace Daldarix.Tests.Base
{
	public class FileSupportInfoTests
	{
		[Fact]
		public void MatchesExtensionsIgnoringCaseAndBuildsDialogFilter()
		{
			var hdr = new FileSupportInfo();
			hdr.Add("Radiance HDR", new[] { "*.hdr", "*.pic" });
			hdr.Lock();
			var png = new FileSupportInfo();
			png.Add("PNG Image", new[] { "*.png" });
			png.Add("Radiance HDR", new[] { "*.HDR", "*.rgbe" });

			var info = new FileSupportInfo();
			info.Assimilate(hdr, true);
			// Both sources have a Radiance HDR entry, and they merge into one: *.HDR matches the
			// existing *.hdr, so only *.rgbe is added.
			info.Assimilate(png, true);

			Assert.True(info.SupportsFilePath(@"C:\images\Sky.HDR"));
			Assert.True(info.SupportsFilePath("/tmp/a.b/scene.Png"));
			Assert.False(info.SupportsFilePath("/tmp/png.jpg"));
			// A path with no extension is refused, even when its name spells a supported
			// extension.
			Assert.False(info.SupportsFilePath("/tmp/hdr"));
			Assert.True(info.SupportsUri(new Uri("file:///tmp/probe.pic")));
			Assert.Throws<InvalidOperationException>(() => hdr.Add("JPEG", new[] { "*.jpg" }));

			Assert.Equal(
				"All supported (*.hdr;*.pic;*.rgbe;*.png)|*.hdr;*.pic;*.rgbe;*.png|Radiance HDR (*.hdr;*.pic;*.rgbe)|*.hdr;*.pic;*.rgbe|PNG Image (*.png)|*.png|All files (*.*)|*.*",
				info.BuildFileDialogFilterString("All supported", true, true));
			Assert.Equal("Images (*.x)|*.x|Radiance HDR (*.hdr;*.pic)|*.hdr;*.pic", hdr.BuildFileDialogFilterString("Images (*.x)|*.x", false, true));
			// With false for the last argument, the hdr entry is not appended and only the given
			// prefix comes back.
			Assert.Equal("Images (*.x)|*.x", hdr.BuildFileDialogFilterString("Images (*.x)|*.x", false, false));
		}
	}
}
