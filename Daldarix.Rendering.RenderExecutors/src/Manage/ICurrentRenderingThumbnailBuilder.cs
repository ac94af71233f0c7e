/*
 * Declares building an image at a given resolution and saving images to a file name with optional
 * bitmap metadata. One overload also takes a list of file names by reference.
 */
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.RenderJob;
using Daldarix.Exchange.Imaging.Types;
using System.Collections.Generic;
using BitmapMetadata = System.Windows.Media.Imaging.BitmapMetadata;

namespace Daldarix.Rendering.RenderExecutors.Manage
{
    public interface ICurrentRenderingThumbnailBuilder
    {
        Image BuildCurrentThumbnail(Int2 res);
        void SaveImages(string filename, BitmapMetadata metadata = null);
        void SaveImages(string filename, ref List<string> outputFilenames, BitmapMetadata metadata = null);
    }
}
