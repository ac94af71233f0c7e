/*
 * Writes one geometry layer as a sequence of optional sub-chunks (normals, tangents, vertex
 * colors, texture coordinates, materials and groups) and reads them back in that same fixed order
 * into a new GeometryLayerData added to the caller's collection. Each present element is
 * serialized into its own memory stream and handed to ChunkData.WriteChunk under its chunk id.
 * Material and group payloads go to their own serializers, with the asset directory passed on for
 * materials. Every payload starts with the mapping mode and reference mode as int32, which the
 * reader consumes before it builds the LayerElementData and calls the matching element reader.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Scene.Types;

namespace Daldarix.Exchange.BxfScene.Types
{
	internal static class GeometryLayerDataSerializer
	{
		/// <summary>
		/// Chunks are written in the same order the reader probes for them, so reordering these
		/// blocks on one side only breaks reading.
		/// </summary>
		internal static void WriteGeometryLayerChunkData(GeometryLayerData geometryLayer, BinaryWriter geometryLayerChunkWriter, string assetDirectoryPath)
		{
			// Chunk Layer
			if (geometryLayer.Normals != null)
			{
				// The payload is built completely in memory first, so WriteChunk receives the
				// whole record for this chunk id as one stream.
				using (var stream = new MemoryStream())
				{
					var writer = new BinaryWriter(stream);
					WriteChunkData(writer, geometryLayer.Normals);
					ChunkData.WriteChunk(ChunkData.ChunkIds.Normals, geometryLayerChunkWriter, stream);
				}
			}

			if (geometryLayer.Tangents != null)
			{
				using (var stream = new MemoryStream())
				{
					var writer = new BinaryWriter(stream);
					WriteChunkData(writer, geometryLayer.Tangents);
					ChunkData.WriteChunk(ChunkData.ChunkIds.Tangents, geometryLayerChunkWriter, stream);
				}
			}

			if (geometryLayer.VertexColors != null)
			{
				using (var stream = new MemoryStream())
				{
					var writer = new BinaryWriter(stream);
					WriteChunkData(writer, geometryLayer.VertexColors);
					ChunkData.WriteChunk(ChunkData.ChunkIds.Colors, geometryLayerChunkWriter, stream);
				}
			}

			if (geometryLayer.TextureCoordinates != null)
			{
				using (var stream = new MemoryStream())
				{
					var writer = new BinaryWriter(stream);
					// This call resolves to the Float2 overload (layer first, writer second),
					// which writes two floats per entry instead of four.
					WriteChunkData(geometryLayer.TextureCoordinates, writer);
					ChunkData.WriteChunk(ChunkData.ChunkIds.TextureCoordinates, geometryLayerChunkWriter, stream);
				}
			}

			if (geometryLayer.Materials != null)
			{
				using (var stream = new MemoryStream())
				{
					var writer = new BinaryWriter(stream);
					MaterialDataSerializer.WriteChunkData(geometryLayer.Materials, writer, assetDirectoryPath);
					ChunkData.WriteChunk(ChunkData.ChunkIds.Materials, geometryLayerChunkWriter, stream);
				}
			}

			if (geometryLayer.Groups != null)
			{
				using (var stream = new MemoryStream())
				{
					var writer = new BinaryWriter(stream);
					GroupDataSerializer.WriteChunkData(geometryLayer.Groups, writer);
					ChunkData.WriteChunk(ChunkData.ChunkIds.Groups, geometryLayerChunkWriter, stream);
				}
			}
		}

		internal static void ReadGeometryLayerChunkData(BinaryReader reader, ICollection<GeometryLayerData> geometryLayerData, string assetDirectoryPath)
		{
			var geometryLayer = new GeometryLayerData();

			// Each probe expects the chunks in the writer's order; only a positive size means the
			// chunk is present and its payload follows.
			if (ChunkData.ReadChunkHeaderAndReturnChunkSize(reader, ChunkData.ChunkIds.Normals, false) > 0)
			{
				// The mapping and reference modes are read here rather than in ReadChunkData
				// because the LayerElementData constructor needs them.
				var mappingMode = (Scene.Types.LayerMappingModeType)reader.ReadInt32();
				var referenceMode = (Scene.Types.LayerReferenceModeType)reader.ReadInt32();
				geometryLayer.Normals = new LayerElementData<Float4>(mappingMode, referenceMode);
				ReadChunkData(reader, geometryLayer.Normals);
			}

			if (ChunkData.ReadChunkHeaderAndReturnChunkSize(reader, ChunkData.ChunkIds.Tangents, false) > 0)
			{
				var mappingMode = (Scene.Types.LayerMappingModeType)reader.ReadInt32();
				var referenceMode = (Scene.Types.LayerReferenceModeType)reader.ReadInt32();
				geometryLayer.Tangents = new LayerElementData<Float4>(mappingMode, referenceMode);
				ReadChunkData(reader, geometryLayer.Tangents);
			}

			if (ChunkData.ReadChunkHeaderAndReturnChunkSize(reader, ChunkData.ChunkIds.Colors, false) > 0)
			{
				var mappingMode = (Scene.Types.LayerMappingModeType)reader.ReadInt32();
				var referenceMode = (Scene.Types.LayerReferenceModeType)reader.ReadInt32();
				geometryLayer.VertexColors = new LayerElementData<Float4>(mappingMode, referenceMode);
				ReadChunkData(reader, geometryLayer.VertexColors);
			}

			if (ChunkData.ReadChunkHeaderAndReturnChunkSize(reader, ChunkData.ChunkIds.TextureCoordinates, false) > 0)
			{
				var mappingMode = (Scene.Types.LayerMappingModeType)reader.ReadInt32();
				var referenceMode = (Scene.Types.LayerReferenceModeType)reader.ReadInt32();
				geometryLayer.TextureCoordinates = new LayerElementData<Float2>(mappingMode, referenceMode);
				ReadChunkData(reader, geometryLayer.TextureCoordinates);
			}

			if (ChunkData.ReadChunkHeaderAndReturnChunkSize(reader, ChunkData.ChunkIds.Materials, false) > 0)
			{
				var mappingMode = (Scene.Types.LayerMappingModeType)reader.ReadInt32();
				var referenceMode = (Scene.Types.LayerReferenceModeType)reader.ReadInt32();
				geometryLayer.Materials = new LayerElementData<MaterialData>(mappingMode, referenceMode);
				MaterialDataSerializer.ReadChunkData(reader, geometryLayer.Materials, assetDirectoryPath);
			}

			if (ChunkData.ReadChunkHeaderAndReturnChunkSize(reader, ChunkData.ChunkIds.Groups, false) > 0)
			{
				var mappingMode = (Scene.Types.LayerMappingModeType)reader.ReadInt32();
				var referenceMode = (Scene.Types.LayerReferenceModeType)reader.ReadInt32();
				geometryLayer.Groups = new LayerElementData<GroupData>(mappingMode, referenceMode);
				GroupDataSerializer.ReadChunkData(reader, geometryLayer.Groups);
			}

			// The layer is added even when no chunk was present; in that case none of its element
			// properties are assigned here.
			geometryLayerData.Add(geometryLayer);
		}

		/// <summary>
		/// Payload layout: mapping mode, reference mode, data count and index count as int32, then
		/// X, Y, Z and W as floats for each entry, then each index. For example, 2 normals with 3
		/// indices take 16 + 32 + 12 = 60 bytes.
		/// </summary>
		private static void WriteChunkData(BinaryWriter chunkWriter, LayerElementData<Float4> layerData)
		{
			// Write Meta Data
			chunkWriter.Write((int)layerData.MappingMode);
			chunkWriter.Write((int)layerData.ReferenceMode);
			chunkWriter.Write(layerData.Data.Count);
			// A null index list is written as count 0 with no entries, so the reader adds no
			// indices.
			chunkWriter.Write((layerData.DataIndices == null ? 0 : layerData.DataIndices.Count));

			// Write Data
			foreach (var data in layerData.Data)
			{
				chunkWriter.Write(data.X);
				chunkWriter.Write(data.Y);
				chunkWriter.Write(data.Z);
				chunkWriter.Write(data.W);
			}

			// Write Indices
			if (layerData.DataIndices != null)
			{
				foreach (var index in layerData.DataIndices)
				{
					chunkWriter.Write(index);
				}
			}
		}

		private static void ReadChunkData(BinaryReader reader, LayerElementData<Float4> layerData)
		{
			// Capacities are preset from the stored counts; the index list's capacity is set only
			// when the count is positive.
			int dataCount = reader.ReadInt32();
			layerData.Data.Capacity = dataCount;

			int dataIndicesCount = reader.ReadInt32();
			if (dataIndicesCount > 0) layerData.DataIndices.Capacity = dataIndicesCount;

			// Read Data
			for (int i = 0; i < dataCount; i++)
			{
				var value = default(Float4);
				value.X = reader.ReadSingle();
				value.Y = reader.ReadSingle();
				value.Z = reader.ReadSingle();
				value.W = reader.ReadSingle();
				layerData.Data.Add(value);
			}

			for (int i = 0; i < dataIndicesCount; i++)
			{
				layerData.DataIndices.Add(reader.ReadInt32());
			}
		}

		/// <summary>
		/// Same layout as the Float4 overload, but each entry is two floats, so 2 entries with no
		/// indices take 16 + 16 = 32 bytes.
		/// </summary>
		private static void WriteChunkData(LayerElementData<Float2> layerData, BinaryWriter chunkWriter)
		{
			// Write Meta Data
			chunkWriter.Write((int)layerData.MappingMode);
			chunkWriter.Write((int)layerData.ReferenceMode);
			chunkWriter.Write(layerData.Data.Count);
			chunkWriter.Write((layerData.DataIndices == null ? 0 : layerData.DataIndices.Count));

			// Write Data
			foreach (var data in layerData.Data)
			{
				chunkWriter.Write(data.X);
				chunkWriter.Write(data.Y);
			}

			// Write Indices
			if (layerData.DataIndices != null)
			{
				foreach (var index in layerData.DataIndices)
				{
					chunkWriter.Write(index);
				}
			}
		}

		/// <summary>
		/// Reads the Float2 layout; entries are read before indices to match the write order.
		/// </summary>
		private static void ReadChunkData(BinaryReader reader, LayerElementData<Float2> layerData)
		{
			int dataCount = reader.ReadInt32();
			layerData.Data.Capacity = dataCount;

			int dataIndicesCount = reader.ReadInt32();
			if (dataIndicesCount > 0) layerData.DataIndices.Capacity = dataIndicesCount;

			// Read Data
			for (int i = 0; i < dataCount; i++)
			{
				var value = default(Float2);
				value.X = reader.ReadSingle();
				value.Y = reader.ReadSingle();
				layerData.Data.Add(value);
			}

			for (int i = 0; i < dataIndicesCount; i++)
			{
				layerData.DataIndices.Add(reader.ReadInt32());
			}
		}
	}
}
