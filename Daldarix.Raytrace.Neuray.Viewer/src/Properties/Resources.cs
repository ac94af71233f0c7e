using System.Drawing;

namespace Daldarix.Raytrace.Neuray.Viewer.Properties
{
    /// <summary>
    /// The images this assembly carries, embedded beside the code.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// The badge drawn over the thumbnails of multi-layer materials.
        /// </summary>
        internal static Bitmap multi_layer64
        {
            get
            {
                using (var stream = typeof(Resources).Assembly.GetManifestResourceStream("Daldarix.Raytrace.Neuray.Viewer.Properties.multi_layer64.png"))
                using (var bitmap = new Bitmap(stream))
                {
                    return new Bitmap(bitmap);
                }
            }
        }
    }
}
