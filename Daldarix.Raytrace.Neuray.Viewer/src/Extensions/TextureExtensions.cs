/*
 * Reads where a texture data model's image lives, returning null unless its asset handle is a
 * UriImageHandle. GetImagePath unescapes the absolute path, or the whole string when the URI is
 * relative.
 */
using Daldarix.Common.Asset.Asset;
using Daldarix.Common.DataModel.DataModels;
using System;

namespace Daldarix.Raytrace.Neuray.Viewer.Extensions
{
	public static class TextureExtensions
	{
		public static Uri GetImageUri(this IInventoryTextureDataModel dataModel)
		{
			if (dataModel.AssetHandle is UriImageHandle imageHandle)
			{
				return imageHandle.Uri;
			}
			return null;
		}
		public static string GetImagePath(this IInventoryTextureDataModel dataModel)
		{
			var uri = dataModel.GetImageUri();
			if (uri != null)
			{
				return uri.IsAbsoluteUri ? Uri.UnescapeDataString(uri.AbsolutePath) : Uri.UnescapeDataString(uri.ToString());
			}
			return null;
		}
	}

}
