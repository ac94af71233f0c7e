/*
 * Declares building a thumbnail of the current rendering at a given resolution, and saving its
 * images under a file name with optional metadata.
 */
namespace Daldarix.Rendering.RenderExecutors.Manage
{
    using System.Collections.Generic;
    using System.Windows.Media.Imaging;
    using Daldarix.Common.Base.Types;
    using Daldarix.Exchange.Imaging.Types;

    public interface ICurrentRenderingThumbnailBuilder
	{
		Image BuildCurrentThumbnail(Int2 res);

		List<Image> SaveImages(string filename, BitmapMetadata metadata=null);
	}
}
