/*
 * Supplies texture bytes for image paths missing on disk by extracting the image embedded in the
 * model document into the temp folder.
 */
using System.IO;
using Daldarix.Common.Base;
using Daldarix.Exchange.SolidWorksUtils;
using SolidWorks.Interop.sldworks;
using PathSettings = Daldarix.Common.Base.PathSettings;

namespace SolidWorks.Visualize.Implementation.Build
{
    public class VizAPIUserTextureImageAccessor : IUserTextureImageAccessor
    {
        private ModelDocExtension _modelDocExtension;

        public VizAPIUserTextureImageAccessor(IModelDoc2 modelDoc)
        {
            _modelDocExtension = modelDoc.Extension;
        }

        public byte[] GetTextureImage(string imagePath)
        {
            // Returns null for a null or empty path, for a path that exists on disk, or when
            // extraction yields no data.
            if (!string.IsNullOrEmpty(imagePath))
            {
                if (!File.Exists(imagePath))
                {
                    // Only the file name is kept, so "maps/wood.png" is extracted as "wood.png"
                    // under the temp folder.
                    string tempImagePath = Path.Combine(PathSettings.FolderPaths.TempViz, Path.GetFileName(imagePath));
                    _modelDocExtension.ExtractImageData(tempImagePath, out object imageData);
                    if (imageData != null)
                    {
                        return (byte[])imageData;
                    }
                }
            }
            return null;
        }

        public bool ExtractBeforeResolve()
        {
            return true;
        }
    }
}
