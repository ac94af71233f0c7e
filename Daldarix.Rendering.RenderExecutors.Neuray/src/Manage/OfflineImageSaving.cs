/*
 * Saves the composited render output to disk and builds thumbnails of it for the current
 * rendering. It passes both jobs to the context's OutputCompositionHandler and locks this instance
 * around each call, so a save and a thumbnail build never overlap through it.
 */
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Offline;
using Daldarix.Exchange.Imaging.Types;
using Daldarix.Rendering.RenderExecutors.Context;
using Daldarix.Rendering.RenderExecutors.Manage;

namespace Daldarix.Rendering.RenderExecutors.Manage
{
	public class OfflineImageSaving : ICurrentRenderingThumbnailBuilder
	{
		private readonly IRenderExecutorExecutorContext viewContext;
		private readonly IRenderDefinitionProvider renderDefinitionProvider;

		public OfflineImageSaving(IRenderExecutorExecutorContext viewContext,
			IRenderDefinitionProvider renderDefinitionProvider)
		{
			this.viewContext = viewContext;
			this.renderDefinitionProvider = renderDefinitionProvider;
		}

		/// <summary>
		/// Returns null when no context was supplied. Otherwise it returns the composed image list
		/// after writing it to filename.
		/// </summary>
		public List<Image> SaveImages(string filename, BitmapMetadata metadata = null)
		{
			if (viewContext == null) return null;

			lock (this)
			{
				List<Image> result = viewContext.OutputCompositionHandler.CompositeImage();
				viewContext.OutputCompositionHandler.SaveImagesToFile(result, filename, metadata);
				return result;
			}
		}
		/// <summary>
		/// Unlike SaveImages, does not check for a null context.
		/// </summary>
		public Image BuildCurrentThumbnail(Int2 res)
		{
			lock (this)
			{
				return viewContext.OutputCompositionHandler.CompositeThumbnail(res);
			}
		}
	}
}
