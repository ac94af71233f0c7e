/*
 * Event data that carries a preview image in PreviewData.
 */
using System;
using Daldarix.Exchange.Imaging.Types;
namespace Daldarix.Raytrace.RendererApi.Mapper.Offline
{
	public class RemotePreviewEventArgs : EventArgs
	{
		public Image PreviewData { get; set; }
	}
}
