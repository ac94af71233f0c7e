/*
 * Serializes a texture description in two forms: an XML element with scalar attributes and four
 * child elements, and a binary chunk with a fixed field order that ends in a file name. Both
 * writers copy the texture's source file into the asset directory through CopyAssetFile and store
 * only the resulting file name. Both readers rebuild the source URI from that name through
 * GetAssetUri, which rejects names that would leave the directory. Each reader returns null when
 * the element or chunk is absent, so the texture is optional in both formats, and the read order
 * of each format must mirror its write order.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using Daldarix.Exchange.Common.Types;

namespace Daldarix.Exchange.BxfScene.Types
{
	internal static class TextureDataSerializer
	{
		/// <summary>
		/// A null texture writes nothing, which DeserializeTextureData later reads back as null
		/// because the start element is missing.
		/// </summary>
		internal static void SerializeTextureData(XmlWriter xmlWriter, Scene.Types.TextureData textureData, string attributeName, string assetDirectoryPath)
		{
			if (textureData == null) return;

			xmlWriter.WriteStartElement(attributeName);
			{
				// Source
				if ((textureData.Source != null) && (!String.IsNullOrEmpty(textureData.Source.LocalPath)))
				{
					string fileName = CopyAssetFile(textureData.Source.LocalPath, assetDirectoryPath);

					xmlWriter.WriteAttributeString("FileName", fileName);
				}

				// Simple types
				xmlWriter.WriteAttributeString("AddressU", textureData.AddressU.ToString());
				xmlWriter.WriteAttributeString("AddressV", textureData.AddressV.ToString());
				xmlWriter.WriteAttributeString("AddressW", textureData.AddressW.ToString());
				// Floats use the round-trip "R" format in invariant culture so parsing restores
				// the same value; enums and booleans are written as their ToString names for
				// Enum.Parse and bool.Parse on the read side.
				xmlWriter.WriteAttributeString("Amplification", textureData.Amplification.ToString("R", CultureInfo.InvariantCulture));
				xmlWriter.WriteAttributeString("DoNormalMapConversion", textureData.DoNormalMapConversion.ToString());
				xmlWriter.WriteAttributeString("DoNormalMapHeuristicCheck", textureData.DoNormalMapHeuristicCheck.ToString());
				xmlWriter.WriteAttributeString("EnableAlphaToColor", textureData.EnableAlphaToColor.ToString());
				xmlWriter.WriteAttributeString("EnableGreyscaleOperation", textureData.EnableGreyscaleOperation.ToString());
				xmlWriter.WriteAttributeString("EnableInversion", textureData.EnableInversion.ToString());
				xmlWriter.WriteAttributeString("EnableModulation", textureData.EnableModulation.ToString());
				xmlWriter.WriteAttributeString("EnableTransparencyFromAlpha", textureData.EnableTransparencyFromAlpha.ToString());
				xmlWriter.WriteAttributeString("EnableTransparentBorder", textureData.EnableTransparentBorder.ToString());
				xmlWriter.WriteAttributeString("GammaCorrection", textureData.GammaCorrection.ToString("R", CultureInfo.InvariantCulture));
				xmlWriter.WriteAttributeString("MagFilter", textureData.MagFilter.ToString());
				xmlWriter.WriteAttributeString("MinFilter", textureData.MinFilter.ToString());
				xmlWriter.WriteAttributeString("MipBias", textureData.MipBias.ToString("R", CultureInfo.InvariantCulture));
				xmlWriter.WriteAttributeString("MipFilter", textureData.MipFilter.ToString());
				xmlWriter.WriteAttributeString("ProceduralMapping", textureData.ProceduralMapping.ToString());
				xmlWriter.WriteAttributeString("ProceduralMappingInWorldSpace", textureData.ProceduralMappingInWorldSpace.ToString());
				xmlWriter.WriteAttributeString("ShiftS", textureData.ShiftS.ToString("R", CultureInfo.InvariantCulture));
				xmlWriter.WriteAttributeString("ShiftT", textureData.ShiftT.ToString("R", CultureInfo.InvariantCulture));
				xmlWriter.WriteAttributeString("TileS", textureData.TileS.ToString("R", CultureInfo.InvariantCulture));
				xmlWriter.WriteAttributeString("TileT", textureData.TileT.ToString("R", CultureInfo.InvariantCulture));

				// Complex types
				Float4Serializer.SerializeFloat4(xmlWriter, textureData.BorderColorRgba, "BorderColorRgba");
				Float3Serializer.SerializeFloat3(xmlWriter, textureData.ColorGainRgb, "ColorGainRgb");
				Float3Serializer.SerializeFloat3(xmlWriter, textureData.ColorOffsetRgb, "ColorOffsetRgb");
				Matrix44Serializer.SerializeMatrix44(xmlWriter, textureData.ProceduralMappingTransform, "ProceduralMappingTransform");
			}
			xmlWriter.WriteEndElement();
		}

		internal static Scene.Types.TextureData DeserializeTextureData(XmlReader xmlReader, string attributeName, string assetDirectoryPath)
		{
			// A missing element is not an error: the caller gets null and the reader is not
			// advanced.
			if (!xmlReader.IsStartElement(attributeName)) return null;

			var textureData = new Scene.Types.TextureData();

			// Simple types
			{
				// All attributes are read before ReadStartElement moves past the start tag. A
				// missing required attribute passes null to Enum.Parse, bool.Parse or float.Parse,
				// which throws; only FileName may be absent.
				string fileName = xmlReader.GetAttribute("FileName");
				if (!string.IsNullOrEmpty(fileName)) textureData.Source = GetAssetUri(assetDirectoryPath, fileName);
				textureData.AddressU = (Scene.Types.TextureData.AddressType)Enum.Parse(typeof(Scene.Types.TextureData.AddressType), xmlReader.GetAttribute("AddressU"));
				textureData.AddressV = (Scene.Types.TextureData.AddressType)Enum.Parse(typeof(Scene.Types.TextureData.AddressType), xmlReader.GetAttribute("AddressV"));
				textureData.AddressW = (Scene.Types.TextureData.AddressType)Enum.Parse(typeof(Scene.Types.TextureData.AddressType), xmlReader.GetAttribute("AddressW"));
				textureData.Amplification = float.Parse(xmlReader.GetAttribute("Amplification"), CultureInfo.InvariantCulture);
				textureData.DoNormalMapConversion = bool.Parse(xmlReader.GetAttribute("DoNormalMapConversion"));
				textureData.DoNormalMapHeuristicCheck = bool.Parse(xmlReader.GetAttribute("DoNormalMapHeuristicCheck"));
				textureData.EnableAlphaToColor = bool.Parse(xmlReader.GetAttribute("EnableAlphaToColor"));
				textureData.EnableGreyscaleOperation = bool.Parse(xmlReader.GetAttribute("EnableGreyscaleOperation"));
				textureData.EnableInversion = bool.Parse(xmlReader.GetAttribute("EnableInversion"));
				textureData.EnableModulation = bool.Parse(xmlReader.GetAttribute("EnableModulation"));
				textureData.EnableTransparencyFromAlpha = bool.Parse(xmlReader.GetAttribute("EnableTransparencyFromAlpha"));
				textureData.EnableTransparentBorder = bool.Parse(xmlReader.GetAttribute("EnableTransparentBorder"));
				textureData.GammaCorrection = float.Parse(xmlReader.GetAttribute("GammaCorrection"), CultureInfo.InvariantCulture);
				textureData.MagFilter = (Scene.Types.TextureData.FilterType)Enum.Parse(typeof(Scene.Types.TextureData.FilterType), xmlReader.GetAttribute("MagFilter"));
				textureData.MinFilter = (Scene.Types.TextureData.FilterType)Enum.Parse(typeof(Scene.Types.TextureData.FilterType), xmlReader.GetAttribute("MinFilter"));
				textureData.MipBias = float.Parse(xmlReader.GetAttribute("MipBias"), CultureInfo.InvariantCulture);
				textureData.MipFilter = (Scene.Types.TextureData.FilterType)Enum.Parse(typeof(Scene.Types.TextureData.FilterType), xmlReader.GetAttribute("MipFilter"));
				textureData.ProceduralMapping = (Scene.Types.TextureData.ProceduralMappingType)Enum.Parse(typeof(Scene.Types.TextureData.ProceduralMappingType), xmlReader.GetAttribute("ProceduralMapping"));
				textureData.ProceduralMappingInWorldSpace = bool.Parse(xmlReader.GetAttribute("ProceduralMappingInWorldSpace"));
				textureData.ShiftS = float.Parse(xmlReader.GetAttribute("ShiftS"), CultureInfo.InvariantCulture);
				textureData.ShiftT = float.Parse(xmlReader.GetAttribute("ShiftT"), CultureInfo.InvariantCulture);
				textureData.TileS = float.Parse(xmlReader.GetAttribute("TileS"), CultureInfo.InvariantCulture);
				textureData.TileT = float.Parse(xmlReader.GetAttribute("TileT"), CultureInfo.InvariantCulture);
			}

			// After the start tag, the four child elements are read in the writer's order, then
			// the closing tag of the texture element.
			xmlReader.ReadStartElement(attributeName);

			// Complex types
			{
				textureData.BorderColorRgba = Float4Serializer.DeserializeFloat4(xmlReader, "BorderColorRgba");
				textureData.ColorGainRgb = Float3Serializer.DeserializeFloat3(xmlReader, "ColorGainRgb");
				textureData.ColorOffsetRgb = Float3Serializer.DeserializeFloat3(xmlReader, "ColorOffsetRgb");
				textureData.ProceduralMappingTransform = Matrix44Serializer.DeserializeMatrix44(xmlReader, "ProceduralMappingTransform");
			}

			xmlReader.ReadEndElement(); // attributeName

			return textureData;
		}

		/// <summary>
		/// Binary layout: three address modes as int32, amplification, border color (4 floats),
		/// color gain and color offset (3 floats each), eight flags as one-byte booleans, gamma,
		/// mag and min filter, mip bias, mip filter, procedural mapping, the world-space flag, the
		/// transform rows A to D (4 floats each), shift and tile for S and T, and finally the
		/// source file name as a length-prefixed string.
		/// </summary>
		internal static void WriteTextureData(BinaryWriter chunkWriter, ChunkData.ChunkIds chunkId, Scene.Types.TextureData textureData, string assetDirectoryPath)
		{
			if (textureData == null) return;

			using (var stream = new MemoryStream())
			{
				// Fields are buffered in a memory stream so the whole record is passed to
				// WriteChunk under the caller's chunk id.
				var writer = new BinaryWriter(stream);

				// Primitive types
				writer.Write((int)textureData.AddressU);
				writer.Write((int)textureData.AddressV);
				writer.Write((int)textureData.AddressW);
				writer.Write(textureData.Amplification);
				writer.Write(textureData.BorderColorRgba.X);
				writer.Write(textureData.BorderColorRgba.Y);
				writer.Write(textureData.BorderColorRgba.Z);
				writer.Write(textureData.BorderColorRgba.W);
				writer.Write(textureData.ColorGainRgb.X);
				writer.Write(textureData.ColorGainRgb.Y);
				writer.Write(textureData.ColorGainRgb.Z);
				writer.Write(textureData.ColorOffsetRgb.X);
				writer.Write(textureData.ColorOffsetRgb.Y);
				writer.Write(textureData.ColorOffsetRgb.Z);
				writer.Write(textureData.DoNormalMapConversion);
				writer.Write(textureData.DoNormalMapHeuristicCheck);
				writer.Write(textureData.EnableAlphaToColor);
				writer.Write(textureData.EnableGreyscaleOperation);
				writer.Write(textureData.EnableInversion);
				writer.Write(textureData.EnableModulation);
				writer.Write(textureData.EnableTransparencyFromAlpha);
				writer.Write(textureData.EnableTransparentBorder);
				writer.Write(textureData.GammaCorrection);
				writer.Write((int)textureData.MagFilter);
				writer.Write((int)textureData.MinFilter);
				writer.Write(textureData.MipBias);
				writer.Write((int)textureData.MipFilter);
				writer.Write((int)textureData.ProceduralMapping);
				writer.Write(textureData.ProceduralMappingInWorldSpace);
				writer.Write(textureData.ProceduralMappingTransform.A.X);
				writer.Write(textureData.ProceduralMappingTransform.A.Y);
				writer.Write(textureData.ProceduralMappingTransform.A.Z);
				writer.Write(textureData.ProceduralMappingTransform.A.W);
				writer.Write(textureData.ProceduralMappingTransform.B.X);
				writer.Write(textureData.ProceduralMappingTransform.B.Y);
				writer.Write(textureData.ProceduralMappingTransform.B.Z);
				writer.Write(textureData.ProceduralMappingTransform.B.W);
				writer.Write(textureData.ProceduralMappingTransform.C.X);
				writer.Write(textureData.ProceduralMappingTransform.C.Y);
				writer.Write(textureData.ProceduralMappingTransform.C.Z);
				writer.Write(textureData.ProceduralMappingTransform.C.W);
				writer.Write(textureData.ProceduralMappingTransform.D.X);
				writer.Write(textureData.ProceduralMappingTransform.D.Y);
				writer.Write(textureData.ProceduralMappingTransform.D.Z);
				writer.Write(textureData.ProceduralMappingTransform.D.W);
				writer.Write(textureData.ShiftS);
				writer.Write(textureData.ShiftT);
				writer.Write(textureData.TileS);
				writer.Write(textureData.TileT);

				// Source is a complex type
				if ((textureData.Source != null) && (!string.IsNullOrEmpty(textureData.Source.LocalPath)) && File.Exists(textureData.Source.LocalPath))
				{
					string fileName = CopyAssetFile(textureData.Source.LocalPath, assetDirectoryPath);
					writer.Write(fileName);
				}
				else
				{
					writer.Write(string.Empty);
				}

				ChunkData.WriteChunk(chunkId, chunkWriter, stream);
			}
		}

		internal static Scene.Types.TextureData ReadTextureData(BinaryReader reader, ChunkData.ChunkIds chunkId, string assetDirectoryPath)
		{
			// A non-positive size means the chunk is absent and the texture is null; otherwise
			// every field is read in the exact order WriteTextureData wrote it.
			int chunkSize = ChunkData.ReadChunkHeaderAndReturnChunkSize(reader, chunkId, false);
			if (chunkSize <= 0) return null;

			// These locals are filled one group at a time and then assigned into the texture. Each
			// assignment stores the current values, so reusing float4 for the border color and the
			// four matrix rows leaves the earlier groups unchanged.
			Common.Types.Float3 float3;
			Common.Types.Float4 float4;
			Common.Types.Matrix44 matrix44;

			var textureData = new Scene.Types.TextureData();
			// Enums are stored as their int32 values, so the numeric values of these enums must
			// stay stable for existing files to read back correctly.
			textureData.AddressU = (Scene.Types.TextureData.AddressType)reader.ReadInt32();
			textureData.AddressV = (Scene.Types.TextureData.AddressType)reader.ReadInt32();
			textureData.AddressW = (Scene.Types.TextureData.AddressType)reader.ReadInt32();

			textureData.Amplification = reader.ReadSingle();
			float4.X = reader.ReadSingle();
			float4.Y = reader.ReadSingle();
			float4.Z = reader.ReadSingle();
			float4.W = reader.ReadSingle();
			textureData.BorderColorRgba = float4;

			float3.X = reader.ReadSingle();
			float3.Y = reader.ReadSingle();
			float3.Z = reader.ReadSingle();
			textureData.ColorGainRgb = float3;

			float3.X = reader.ReadSingle();
			float3.Y = reader.ReadSingle();
			float3.Z = reader.ReadSingle();
			textureData.ColorOffsetRgb = float3;

			textureData.DoNormalMapConversion = reader.ReadBoolean();
			textureData.DoNormalMapHeuristicCheck = reader.ReadBoolean();
			textureData.EnableAlphaToColor = reader.ReadBoolean();
			textureData.EnableGreyscaleOperation = reader.ReadBoolean();
			textureData.EnableInversion = reader.ReadBoolean();
			textureData.EnableModulation = reader.ReadBoolean();
			textureData.EnableTransparencyFromAlpha = reader.ReadBoolean();
			textureData.EnableTransparentBorder = reader.ReadBoolean();
			textureData.GammaCorrection = reader.ReadSingle();
			textureData.MagFilter = (Scene.Types.TextureData.FilterType)reader.ReadInt32();
			textureData.MinFilter = (Scene.Types.TextureData.FilterType)reader.ReadInt32();
			textureData.MipBias = reader.ReadSingle();
			textureData.MipFilter = (Scene.Types.TextureData.FilterType)reader.ReadInt32();
			textureData.ProceduralMapping = (Scene.Types.TextureData.ProceduralMappingType)reader.ReadInt32();
			textureData.ProceduralMappingInWorldSpace = reader.ReadBoolean();

			float4.X = reader.ReadSingle();
			float4.Y = reader.ReadSingle();
			float4.Z = reader.ReadSingle();
			float4.W = reader.ReadSingle();
			matrix44.A = float4;

			float4.X = reader.ReadSingle();
			float4.Y = reader.ReadSingle();
			float4.Z = reader.ReadSingle();
			float4.W = reader.ReadSingle();
			matrix44.B = float4;

			float4.X = reader.ReadSingle();
			float4.Y = reader.ReadSingle();
			float4.Z = reader.ReadSingle();
			float4.W = reader.ReadSingle();
			matrix44.C = float4;

			float4.X = reader.ReadSingle();
			float4.Y = reader.ReadSingle();
			float4.Z = reader.ReadSingle();
			float4.W = reader.ReadSingle();
			matrix44.D = float4;

			textureData.ProceduralMappingTransform = matrix44;

			textureData.ShiftS = reader.ReadSingle();
			textureData.ShiftT = reader.ReadSingle();
			textureData.TileS = reader.ReadSingle();
			textureData.TileT = reader.ReadSingle();

			// Source is a complex type
			string fileName = reader.ReadString();
			if (!string.IsNullOrEmpty(fileName)) textureData.Source = GetAssetUri(assetDirectoryPath, fileName);

			return textureData;
		}

		/// <summary>
		/// Tries the plain name, then base_1.ext, base_2.ext and so on. A free destination gets a
		/// copy, and an existing file with identical bytes is reused without copying. For example,
		/// if wood.png in the asset directory differs from the source but wood_1.png is free, the
		/// source is copied as wood_1.png and that name is returned.
		/// </summary>
		private static string CopyAssetFile(string sourcePath, string assetDirectoryPath)
		{
			string fileName = Path.GetFileName(sourcePath);
			string baseName = Path.GetFileNameWithoutExtension(fileName);
			string extension = Path.GetExtension(fileName);
			for (int i = 1; ; i++)
			{
				string destPath = Path.Combine(assetDirectoryPath, fileName);
				if (!File.Exists(destPath))
				{
					File.Copy(sourcePath, destPath);
					return fileName;
				}
				// Both files are read fully on each collision to compare their contents, so the
				// same texture written twice ends up sharing one file.
				if (File.ReadAllBytes(sourcePath).SequenceEqual(File.ReadAllBytes(destPath))) return fileName;
				// The suffix is always built from the original base name, so wood_2.png follows
				// wood_1.png rather than wood_1_2.png.
				fileName = String.Format("{0}_{1}{2}", baseName, i, extension);
			}
		}

		/// <summary>
		/// Rejects any name that is not a bare file name, such as sub/a.png, whose GetFileName is
		/// a.png, as well as "." and "..". This keeps the resolved path directly inside the asset
		/// directory.
		/// </summary>
		private static Uri GetAssetUri(string assetDirectoryPath, string fileName)
		{
			if ((fileName != Path.GetFileName(fileName)) || (fileName == ".") || (fileName == ".."))
				throw new ApplicationException(String.Format("Invalid texture file name '{0}'", fileName));

			// The Uri constructor parses the combined path as an absolute URI and throws for a
			// relative one.
			return new Uri(Path.Combine(assetDirectoryPath, fileName));
		}
	}
}
