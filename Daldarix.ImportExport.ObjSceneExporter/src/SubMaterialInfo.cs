/*
 * Holds a submaterial's color, texture path and texture repeat flag, with the color defaulting to
 * (0.5, 0.5, 0.5, 1).
 */
using Daldarix.Exchange.Common.Types;

namespace Daldarix.ImportExport.ObjSceneExporter
{
	internal class SubMaterialInfo
	{
		public Float4 Color = new Float4(0.5f, 0.5f, 0.5f, 1f);

		public string TexturePath;

		public bool TextureRepeat = true;
	}
}
