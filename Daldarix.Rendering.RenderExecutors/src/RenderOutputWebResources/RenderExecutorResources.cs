using System.IO;
using System.IO.Compression;
using System.Reflection;

namespace Daldarix.Rendering.RenderOutputWebResources
{
	/// <summary>
	/// The web viewers written beside panorama and turntable output, and the manifest of a .dsxm
	/// package. Each viewer is embedded as its files and handed out as one zip archive.
	/// </summary>
	public static class RenderExecutorResources
	{
		private const string Prefix = "RenderOutputWebResources/";

		/// <summary>
		/// The panorama viewer: index.html and js/panoramic.js.
		/// </summary>
		public static Stream PanolensZip => Zip("Panolens/");

		/// <summary>
		/// The turntable viewer: Open.html, Data/index.html and Data/js/threesixty.js.
		/// </summary>
		public static Stream Custom360Zip => Zip("Custom360/");

		public static Stream DsxmManifest => typeof(RenderExecutorResources).Assembly.GetManifestResourceStream(Prefix + "manifest.json");

		private static Stream Zip(string folder)
		{
			Assembly assembly = typeof(RenderExecutorResources).Assembly;
			var zip = new MemoryStream();
			using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
			{
				foreach (string name in assembly.GetManifestResourceNames())
				{
					if (!name.StartsWith(Prefix + folder))
					{
						continue;
					}

					using (Stream input = assembly.GetManifestResourceStream(name))
					using (Stream output = archive.CreateEntry(name.Substring(Prefix.Length + folder.Length)).Open())
					{
						input.CopyTo(output);
					}
				}
			}

			zip.Position = 0;
			return zip;
		}
	}
}
