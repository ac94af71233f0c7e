using System.IO;

namespace Daldarix.Raytrace.Neuray.Viewer.Render
{
    /// <summary>
    /// Names output files so that an earlier render in the same folder is never overwritten.
    /// </summary>
    public static class ImageOutputHelper
    {
        /// <summary>
        /// The folder, the prefix and the extension (with its dot) as they are when no such file
        /// exists; else the prefix gets the first free number: "Render.png", "Render_1.png",
        /// "Render_2.png", ...
        /// </summary>
        public static string GetNextAvailableOutputFilename(string outputFolder, string prefix, string extension)
        {
            string filename = Path.Combine(outputFolder, prefix + extension);
            for (int number = 1; File.Exists(filename); number++)
            {
                filename = Path.Combine(outputFolder, prefix + "_" + number + extension);
            }

            return filename;
        }
    }
}
