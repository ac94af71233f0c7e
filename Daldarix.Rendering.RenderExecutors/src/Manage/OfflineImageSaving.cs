/*
 * Composes the current render output and either writes it to files or returns a thumbnail, through
 * the context's output composition handler. Both paths lock the same instance, so a thumbnail is
 * never composed while a save is composing or writing.
 */
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using Daldarix.Common.Base.Types;
using Daldarix.Exchange.Imaging.Types;
using Daldarix.Raytrace.Drawing.Viewer.Interfaces;
using Daldarix.Rendering.RenderExecutors.Context;

namespace Daldarix.Rendering.RenderExecutors.Manage
{
	public class OfflineImageSaving : ICurrentRenderingThumbnailBuilder
	{
		private readonly IRenderExecutorExecutorContext viewContext;

		public OfflineImageSaving(IRenderExecutorExecutorContext viewContext)
		{
			this.viewContext = viewContext;
		}

		/// <summary>
		/// Convenience overload: the names of the files written are collected and then discarded.
		/// </summary>
		public void SaveImages(string filename, BitmapMetadata metadata = null)
		{
			List<string> outputFilenames = new List<string>();
			SaveImages(filename, ref outputFilenames, metadata);
		}

		/// <summary>
		/// Appends the names of the written files to the caller's list; nothing is added when there
		/// is no context.
		/// </summary>
		public void SaveImages(string filename, ref List<string> outputFilenames, BitmapMetadata metadata = null)
		{
			// Without a context nothing is saved.
			if (viewContext == null) return;

			lock (this)
			{
				// Composing and saving happen under one lock, so the files hold the composed
				// image.
				IComposedPixelDataList result = viewContext.OutputCompositionHandler.CompositeImage();
				outputFilenames.AddRange(viewContext.OutputCompositionHandler.SaveImagesToFile(result, filename, metadata));
			}
		}

		/// <summary>
		/// Uses the same lock as SaveImages, so it waits for any save in progress to finish.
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
