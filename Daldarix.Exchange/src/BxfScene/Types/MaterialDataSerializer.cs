/*
 * Converts the material layer of a scene to and from a binary chunk stream. WriteChunkData writes
 * two mode integers, the material count, the index count, one chunk per material and then the raw
 * index list. ReadChunkData expects the stream to be positioned at the count and rebuilds the
 * lists in the same order. Each material chunk body holds the name, the type-specific fields from
 * the matching WriteMaterialData overload, and five texture entries in a fixed order. Every write
 * overload must mirror its Read counterpart field for field, and the chunk id alone tells the
 * reader which concrete material type to build.
 */
namespace Daldarix.Exchange.BxfScene.Types
{
    using System;
    using System.IO;

    using Daldarix.Exchange.Scene.Types;
    using Daldarix.Exchange.Scene.Types.Materials;
    using Daldarix.Exchange.Scene.Types.Materials.Look2;

    /// <summary>
    /// Serializes a material data to and from binary stream.
    /// </summary>
    internal static class MaterialDataSerializer
    {
        /// <summary>
        /// Writes the whole material layer into chunkWriter. For a layer with 2 materials and
        /// indices {0,1,1} the layout is: mapping mode int, reference mode int, 2, 3, two material
        /// chunks, then the ints 0, 1, 1. With null DataIndices the index count is written as 0 and
        /// no index ints follow, so a reader sees the same bytes as for an empty index list.
        /// </summary>
        internal static void WriteChunkData(LayerElementData<MaterialData> layerData,
                                            BinaryWriter chunkWriter,
                                            string assetDirectoryPath)
        {
            // Each mode is cast to int and takes four bytes. ReadChunkData does not read these two
            // values, so its caller must consume them before handing over the reader.
            chunkWriter.Write((int)layerData.MappingMode);
            chunkWriter.Write((int)layerData.ReferenceMode);

            // Both counts come before any chunk, so the reader knows how many material chunks and
            // index ints to expect without scanning ahead.
            chunkWriter.Write(layerData.Data.Count);

            if (layerData.DataIndices == null)
            {
                chunkWriter.Write(0);
            }
            else
            {
                chunkWriter.Write(layerData.DataIndices.Count);
            }

            // Each material body is built in its own fresh MemoryStream. Its full contents,
            // including the texture entries, therefore exist before ChunkData.WriteChunk emits
            // them under the id that WriteMaterialData returns.
            foreach (var materialData in layerData.Data)
            {
                using (var stream = new MemoryStream())
                {
                    var writer = new BinaryWriter(stream);

                    // Writes the name and the type fields and returns the chunk id. The id is only
                    // known after the type dispatch, which is why the chunk itself is written
                    // after its body is complete.
                    var type = WriteMaterialData(writer, materialData);

                    // Texture entries go into the same buffer after the type fields, so they end
                    // up inside the material's chunk. ReadMaterialData reads them at the same
                    // point, right after the type-specific fields.
                    WriteTextureChunkData(writer, materialData, assetDirectoryPath);

                    ChunkData.WriteChunk(type, chunkWriter, stream);

                }
            }

            // The index list comes after all material chunks, matching the second loop in
            // ReadChunkData. This null check mirrors the zero count written for a null list above.
            if (layerData.DataIndices != null)
            {
                foreach (var index in layerData.DataIndices)
                {
                    chunkWriter.Write(index);
                }
            }
        }

        /// <summary>
        /// Reads what WriteChunkData wrote, starting at the material count rather than at the mode
        /// integers. Items are appended with Add, so the lists in layerData gain count materials
        /// and indexCount indices after anything they already hold. When indexCount is above zero,
        /// layerData.DataIndices must already be a list instance, because its Capacity is set and
        /// Add is called on it directly.
        /// </summary>
        internal static void ReadChunkData(BinaryReader reader,
                                           LayerElementData<MaterialData> layerData,
                                           string assetDirectoryPath)
        {
            var count = reader.ReadInt32();

            // A negative count can only come from damaged or foreign data. Rejecting it here
            // raises an ApplicationException with a clear message before the value reaches the
            // capacity calculation.
            if (count < 0)
            {
                throw new ApplicationException("Invalid MaterialData count.");
            }

            // The minimum item size is 1 because each material chunk takes at least one byte. The
            // capacity is only a presize hint; the loop below still adds exactly count items and
            // grows the list if needed.
            layerData.Data.Capacity= GetInitialCapacity(reader, count, 1);

            // The index count is read before any material chunk because WriteChunkData puts both
            // counts ahead of the chunks, even though the indices themselves sit at the end.
            var indexCount = reader.ReadInt32();

            if (indexCount < 0)
            {
                throw new ApplicationException("Invalid MaterialData index count.");
            }

            if (indexCount > 0)
            {
                // Each index is a four-byte int, so 40 bytes left in the stream cap the reserved
                // slots at 10 even if indexCount claims 1,000,000. Setting Capacity only when
                // indexCount is positive leaves DataIndices untouched for an empty index list.
                layerData.DataIndices.Capacity = GetInitialCapacity(reader, indexCount, sizeof(int));
            }

            // Materials must be read before indices because the chunks precede the index ints in
            // the stream.
            for (var i = 0; i < count; ++i)
            {
                var material = ReadMaterialData(reader,
                                            assetDirectoryPath);

                layerData.Data.Add(material);
            }

            // Each index is one four-byte int, as written by the final loop of WriteChunkData.
            for (var i = 0; i < indexCount; ++i)
            {
                layerData.DataIndices.Add(reader.ReadInt32());
            }
        }

        /// <summary>
        /// Returns a capacity no larger than the number of items the rest of the stream could hold.
        /// A huge count in a short stream therefore does not reserve a huge list up front. With
        /// count 500, 1,200 bytes left and item size 4, 1,200 / 4 = 300, and Math.Min gives 300.
        /// With count 50 on the same stream the result is 50.
        /// </summary>
        private static int GetInitialCapacity(BinaryReader reader, int count, int minimumItemSize)
        {
            var stream = reader.BaseStream;

            // Without seeking, Length and Position may be unavailable. In that case no presizing
            // is done and the list grows as items are added; 0 is a valid capacity.
            if (!stream.CanSeek)
            {
                return 0;
            }

            // Clamping to zero covers a position past the end of the stream, where the difference
            // would be negative and would otherwise produce a negative capacity.
            var remaining = Math.Max(0L, stream.Length - stream.Position);
            // The cast stays in range because Math.Min never returns more than count, which is an
            // int. Integer division rounds down, so 7 bytes with item size 4 allow 1 slot.
            return (int)Math.Min(count, remaining / minimumItemSize);
        }

        /// <summary>
        /// Writes the name shared by all material types, then picks the overload for the runtime
        /// type and returns its chunk id. The checks run top to bottom and the first match wins. If
        /// any of these types derives from another listed one, the derived type has to be tested
        /// first. An unlisted MaterialData type throws after its name has already gone into the
        /// buffer.
        /// </summary>
        private static ChunkData.ChunkIds WriteMaterialData(BinaryWriter chunkWriter,
                                            MaterialData materialData)
        {
            // The name is written here once for all types, while each Read method reads it itself
            // as its first field. The name must therefore stay the first thing in every chunk
            // body.
            chunkWriter.Write(materialData.Name);

            if (materialData is AnisotropicMaterialData)
            {
                WriteMaterialData(chunkWriter, (AnisotropicMaterialData)materialData);
                return ChunkData.ChunkIds.MaterialAnisotropic;
            }

            if (materialData is ColorMaterialData)
            {
                WriteMaterialData(chunkWriter, (ColorMaterialData)materialData);
                return ChunkData.ChunkIds.MaterialColor;
            }

            if (materialData is EmissiveMaterialData)
            {
                WriteMaterialData(chunkWriter, (EmissiveMaterialData)materialData);
                return ChunkData.ChunkIds.MaterialEmissive;
            }

            if (materialData is GenericMaterialData)
            {
                WriteMaterialData(chunkWriter, (GenericMaterialData)materialData);
                return ChunkData.ChunkIds.MaterialGeneric;
            }

            if (materialData is GlassMaterialData)
            {
                WriteMaterialData(chunkWriter, (GlassMaterialData)materialData);
                return ChunkData.ChunkIds.MaterialGlass;
            }

            if (materialData is LambertMaterialData)
            {
                WriteMaterialData(chunkWriter, (LambertMaterialData)materialData);
                return ChunkData.ChunkIds.MaterialLambert;
            }

            if (materialData is Look2MaterialData)
            {
                WriteMaterialData(chunkWriter, (Look2MaterialData)materialData);
                return ChunkData.ChunkIds.MaterialLook2;
            }

            if (materialData is MatteMaterialData)
            {
                WriteMaterialData(chunkWriter, (MatteMaterialData)materialData);
                return ChunkData.ChunkIds.MaterialMatte;
            }

            if (materialData is MetallicPaintMaterialData)
            {
                WriteMaterialData(chunkWriter, (MetallicPaintMaterialData)materialData);
                return ChunkData.ChunkIds.MaterialMetallicPaint;
            }

            if (materialData is MetalMaterialData)
            {
                WriteMaterialData(chunkWriter, (MetalMaterialData)materialData);
                return ChunkData.ChunkIds.MaterialMetal;
            }

            if (materialData is PaintMaterialData)
            {
                WriteMaterialData(chunkWriter, (PaintMaterialData)materialData);
                return ChunkData.ChunkIds.MaterialPaint;
            }

            if (materialData is PhongMaterialData)
            {
                WriteMaterialData(chunkWriter, (PhongMaterialData)materialData);
                return ChunkData.ChunkIds.MaterialPhong;
            }

            if (materialData is PlasticMaterialData)
            {
                WriteMaterialData(chunkWriter, (PlasticMaterialData)materialData);
                return ChunkData.ChunkIds.MaterialPlastic;
            }

            if (materialData is XRayMaterialData)
            {
                WriteMaterialData(chunkWriter, (XRayMaterialData)materialData);
                return ChunkData.ChunkIds.MaterialXRay;
            }

            throw new ApplicationException("Unexpected MaterialData type.");
        }

        /// <summary>
        /// Works out the material type by testing the chunk header against each material id in
        /// turn, in the same order the write dispatch uses. It takes the first id for which
        /// ChunkData.ReadChunkHeaderAndReturnChunkSize returns a size above zero. The matching Read
        /// method then fills in the type fields, and the five texture entries are read after that.
        /// If no id matches, an ApplicationException is raised and no material is returned.
        /// </summary>
        private static MaterialData ReadMaterialData(BinaryReader reader,
                                    string assetDirectoryPath)
        {
            // This stays null only on the path that throws, so the texture assignments below
            // always see a built material.
            MaterialData result = null;

            // Only a positive size counts as a match. A chunk with the right id but size 0 falls
            // through to the next id and can end in the exception below.
            if (ChunkData.ReadChunkHeaderAndReturnChunkSize(reader,
                ChunkData.ChunkIds.MaterialAnisotropic, false) > 0)
            {
                result = ReadAnisotropicMaterialData(reader);
            }
            else if (ChunkData.ReadChunkHeaderAndReturnChunkSize(reader,
                ChunkData.ChunkIds.MaterialColor, false) > 0)
            {
                result = ReadColorMaterialData(reader);
            }
            else if (ChunkData.ReadChunkHeaderAndReturnChunkSize(reader,
                ChunkData.ChunkIds.MaterialEmissive, false) > 0)
            {
                result = ReadEmissiveMaterialData(reader);
            }
            else if (ChunkData.ReadChunkHeaderAndReturnChunkSize(reader,
                ChunkData.ChunkIds.MaterialGeneric, false) > 0)
            {
                result = ReadGenericMaterialData(reader);
            }
            else if (ChunkData.ReadChunkHeaderAndReturnChunkSize(reader,
                ChunkData.ChunkIds.MaterialGlass, false) > 0)
            {
                result = ReadGlassMaterialData(reader);
            }
            else if (ChunkData.ReadChunkHeaderAndReturnChunkSize(reader,
                ChunkData.ChunkIds.MaterialLambert, false) > 0)
            {
                result = ReadLambertMaterialData(reader);
            }
            else if (ChunkData.ReadChunkHeaderAndReturnChunkSize(reader,
                ChunkData.ChunkIds.MaterialLook2, false) > 0)
            {
                result = ReadLook2MaterialData(reader);
            }
            else if (ChunkData.ReadChunkHeaderAndReturnChunkSize(reader,
                ChunkData.ChunkIds.MaterialMatte, false) > 0)
            {
                result = ReadMatteMaterialData(reader);
            }
            else if (ChunkData.ReadChunkHeaderAndReturnChunkSize(reader,
                ChunkData.ChunkIds.MaterialMetallicPaint, false) > 0)
            {
                result = ReadMetallicPaintMaterialData(reader);
            }
            else if (ChunkData.ReadChunkHeaderAndReturnChunkSize(reader,
                ChunkData.ChunkIds.MaterialMetal, false) > 0)
            {
                result = ReadMetalMaterialData(reader);
            }
            else if (ChunkData.ReadChunkHeaderAndReturnChunkSize(reader,
                ChunkData.ChunkIds.MaterialPaint, false) > 0)
            {
                result = ReadPaintMaterialData(reader);
            }
            else if (ChunkData.ReadChunkHeaderAndReturnChunkSize(reader,
                ChunkData.ChunkIds.MaterialPhong, false) > 0)
            {
                result = ReadPhongMaterialData(reader);
            }
            else if (ChunkData.ReadChunkHeaderAndReturnChunkSize(reader,
                ChunkData.ChunkIds.MaterialPlastic, false) > 0)
            {
                result = ReadPlasticMaterialData(reader);
            }
            else if (ChunkData.ReadChunkHeaderAndReturnChunkSize(reader,
                ChunkData.ChunkIds.MaterialXRay, false) > 0)
            {
                result = ReadXRayMaterialData(reader);
            }
            else
            {
                throw new ApplicationException("Unexpected MaterialData type.");
            }

            // Texture ids are read in the order anisotropic, bump, diffuse, specular,
            // transparency, which must match the write order in WriteTextureChunkData. Swapping
            // either side would make each read expect the wrong id.
            result.AnisotropicTextureData = TextureDataSerializer.ReadTextureData(reader,
                                                 ChunkData.ChunkIds.TextureAnisotropic,
                                                 assetDirectoryPath);

            result.BumpTextureData = TextureDataSerializer.ReadTextureData(reader,
                                                 ChunkData.ChunkIds.TextureBump,
                                                 assetDirectoryPath);

            result.DiffuseTextureData = TextureDataSerializer.ReadTextureData(reader,
                                                 ChunkData.ChunkIds.TextureDiffuse,
                                                 assetDirectoryPath);

            result.SpecularTextureData = TextureDataSerializer.ReadTextureData(reader,
                                                 ChunkData.ChunkIds.TextureSpecular,
                                                 assetDirectoryPath);

            result.TransparencyTextureData = TextureDataSerializer.ReadTextureData(reader,
                                                 ChunkData.ChunkIds.TextureTransparency,
                                                 assetDirectoryPath);

            return result;
        }

        /// <summary>
        /// The anisotropic body after the name holds two float4 values (diffuse, specular) and then
        /// four float values (roughness X, roughness Y, index of refraction, anisotropy rotation).
        /// ReadAnisotropicMaterialData reads them back in exactly this order.
        /// </summary>
        private static void WriteMaterialData(BinaryWriter chunkWriter,
                                            AnisotropicMaterialData materialData)
        {
            AnimatableFloat4Serializer.WriteAnimatableFloat4Data(chunkWriter, materialData.DiffuseColor);
            AnimatableFloat4Serializer.WriteAnimatableFloat4Data(chunkWriter, materialData.SpecularColor);
            AnimatableFloatSerializer.WriteAnimatableFloatData(chunkWriter, materialData.RoughnessX);
            AnimatableFloatSerializer.WriteAnimatableFloatData(chunkWriter, materialData.RoughnessY);
            AnimatableFloatSerializer.WriteAnimatableFloatData(chunkWriter, materialData.IndexOfRefraction);
            AnimatableFloatSerializer.WriteAnimatableFloatData(chunkWriter, materialData.AnisotropyRotation);
        }

        /// <summary>
        /// Builds the material and reads the name first, since the dispatcher wrote it ahead of the
        /// type fields. The remaining reads follow the write overload's order.
        /// </summary>
        private static AnisotropicMaterialData ReadAnisotropicMaterialData(BinaryReader reader)
        {
            var result = new AnisotropicMaterialData();

            result.Name = reader.ReadString();

            result.DiffuseColor = AnimatableFloat4Serializer.ReadAnimatableFloat4Data(reader);
            result.SpecularColor = AnimatableFloat4Serializer.ReadAnimatableFloat4Data(reader);
            result.RoughnessX = AnimatableFloatSerializer.ReadAnimatableFloatData(reader);
            result.RoughnessY = AnimatableFloatSerializer.ReadAnimatableFloatData(reader);
            result.IndexOfRefraction = AnimatableFloatSerializer.ReadAnimatableFloatData(reader);
            result.AnisotropyRotation = AnimatableFloatSerializer.ReadAnimatableFloatData(reader);

            return result;
        }

        /// <summary>
        /// The Color body is one bool (one byte with BinaryWriter) for vertex color use, then a
        /// float4 color and a float intensity. Emissive uses the same layout, so only the chunk id
        /// tells these two types apart on read.
        /// </summary>
        private static void WriteMaterialData(BinaryWriter chunkWriter,
                                            ColorMaterialData materialData)
        {
            chunkWriter.Write(materialData.UseVertexColor);
            AnimatableFloat4Serializer.WriteAnimatableFloat4Data(chunkWriter, materialData.Color);
            AnimatableFloatSerializer.WriteAnimatableFloatData(chunkWriter, materialData.Intensity);
        }

        /// <summary>
        /// Reads the name, then the bool, color and intensity in the order the Color write overload
        /// used.
        /// </summary>
        private static ColorMaterialData ReadColorMaterialData(BinaryReader reader)
        {
            var result = new ColorMaterialData();

            result.Name = reader.ReadString();

            result.UseVertexColor = reader.ReadBoolean();
            result.Color = AnimatableFloat4Serializer.ReadAnimatableFloat4Data(reader);
            result.Intensity = AnimatableFloatSerializer.ReadAnimatableFloatData(reader);

            return result;
        }

        /// <summary>
        /// Uses the same field layout as the Color overload. The MaterialEmissive chunk id returned
        /// by the dispatcher is what makes the reader build an EmissiveMaterialData instead.
        /// </summary>
        private static void WriteMaterialData(BinaryWriter chunkWriter,
                                            EmissiveMaterialData materialData)
        {
            chunkWriter.Write(materialData.UseVertexColor);
            AnimatableFloat4Serializer.WriteAnimatableFloat4Data(chunkWriter, materialData.Color);
            AnimatableFloatSerializer.WriteAnimatableFloatData(chunkWriter, materialData.Intensity);
        }

        /// <summary>
        /// Mirrors the Emissive write overload: name, bool, color, intensity.
        /// </summary>
        private static EmissiveMaterialData ReadEmissiveMaterialData(BinaryReader reader)
        {
            var result = new EmissiveMaterialData();

            result.Name = reader.ReadString();

            result.UseVertexColor = reader.ReadBoolean();
            result.Color = AnimatableFloat4Serializer.ReadAnimatableFloat4Data(reader);
            result.Intensity = AnimatableFloatSerializer.ReadAnimatableFloatData(reader);

            return result;
        }

        /// <summary>
        /// The Generic body holds the Fresnel transparency flag, three float4 colors (diffuse,
        /// specular, emissive), and then three floats (transparency, roughness, index of
        /// refraction).
        /// </summary>
        private static void WriteMaterialData(BinaryWriter chunkWriter,
                                            GenericMaterialData materialData)
        {
            chunkWriter.Write(materialData.UseFresnelTransparency);
            AnimatableFloat4Serializer.WriteAnimatableFloat4Data(chunkWriter, materialData.DiffuseColor);
            AnimatableFloat4Serializer.WriteAnimatableFloat4Data(chunkWriter, materialData.SpecularColor);
            AnimatableFloat4Serializer.WriteAnimatableFloat4Data(chunkWriter, materialData.EmissiveColor);
            AnimatableFloatSerializer.WriteAnimatableFloatData(chunkWriter, materialData.Transparency);
            AnimatableFloatSerializer.WriteAnimatableFloatData(chunkWriter, materialData.Roughness);
            AnimatableFloatSerializer.WriteAnimatableFloatData(chunkWriter, materialData.IndexOfRefraction);
        }

        /// <summary>
        /// Reads the flag first, then the colors and floats in the write overload's order.
        /// </summary>
        private static GenericMaterialData ReadGenericMaterialData(BinaryReader reader)
        {
            var result = new GenericMaterialData();

            result.Name = reader.ReadString();

            result.UseFresnelTransparency = reader.ReadBoolean();
            result.DiffuseColor = AnimatableFloat4Serializer.ReadAnimatableFloat4Data(reader);
            result.SpecularColor = AnimatableFloat4Serializer.ReadAnimatableFloat4Data(reader);
            result.EmissiveColor = AnimatableFloat4Serializer.ReadAnimatableFloat4Data(reader);
            result.Transparency = AnimatableFloatSerializer.ReadAnimatableFloatData(reader);
            result.Roughness = AnimatableFloatSerializer.ReadAnimatableFloatData(reader);
            result.IndexOfRefraction = AnimatableFloatSerializer.ReadAnimatableFloatData(reader);

            return result;
        }

        /// <summary>
        /// The Glass body holds the two-sided flag, the glass color and then five floats ending
        /// with the Abbe number. The two refraction indices are stored as separate values, inner
        /// before outer.
        /// </summary>
        private static void WriteMaterialData(BinaryWriter chunkWriter,
                                            GlassMaterialData materialData)
        {
            chunkWriter.Write(materialData.TwoSidedRendering);
            AnimatableFloat4Serializer.WriteAnimatableFloat4Data(chunkWriter, materialData.GlassColor);
            AnimatableFloatSerializer.WriteAnimatableFloatData(chunkWriter, materialData.Roughness);
            AnimatableFloatSerializer.WriteAnimatableFloatData(chunkWriter, materialData.IndexOfRefractionIn);
            AnimatableFloatSerializer.WriteAnimatableFloatData(chunkWriter, materialData.IndexOfRefractionOut);
            AnimatableFloatSerializer.WriteAnimatableFloatData(chunkWriter, materialData.ColorDensity);
            AnimatableFloatSerializer.WriteAnimatableFloatData(chunkWriter, materialData.AbbeNumber);
        }

        /// <summary>
        /// Mirrors the Glass write overload, reading the inner index of refraction before the outer
        /// one.
        /// </summary>
        private static GlassMaterialData ReadGlassMaterialData(BinaryReader reader)
        {
            var result = new GlassMaterialData();

            result.Name = reader.ReadString();

            result.TwoSidedRendering = reader.ReadBoolean();
            result.GlassColor = AnimatableFloat4Serializer.ReadAnimatableFloat4Data(reader);
            result.Roughness = AnimatableFloatSerializer.ReadAnimatableFloatData(reader);
            result.IndexOfRefractionIn = AnimatableFloatSerializer.ReadAnimatableFloatData(reader);
            result.IndexOfRefractionOut = AnimatableFloatSerializer.ReadAnimatableFloatData(reader);
            result.ColorDensity = AnimatableFloatSerializer.ReadAnimatableFloatData(reader);
            result.AbbeNumber = AnimatableFloatSerializer.ReadAnimatableFloatData(reader);

            return result;
        }

        /// <summary>
        /// The Lambert body holds three float4 colors (diffuse, emissive, ambient) and one
        /// transparency float. Look2 has the same layout, so the chunk id decides which type is
        /// built on read.
        /// </summary>
        private static void WriteMaterialData(BinaryWriter chunkWriter,
                                            LambertMaterialData materialData)
        {
            AnimatableFloat4Serializer.WriteAnimatableFloat4Data(chunkWriter, materialData.DiffuseColor);
            AnimatableFloat4Serializer.WriteAnimatableFloat4Data(chunkWriter, materialData.EmissiveColor);
            AnimatableFloat4Serializer.WriteAnimatableFloat4Data(chunkWriter, materialData.AmbientColor);
            AnimatableFloatSerializer.WriteAnimatableFloatData(chunkWriter, materialData.Transparency);
        }

        /// <summary>
        /// Mirrors the Lambert write overload field for field after the name.
        /// </summary>
        private static LambertMaterialData ReadLambertMaterialData(BinaryReader reader)
        {
            var result = new LambertMaterialData();

            result.Name = reader.ReadString();

            result.DiffuseColor = AnimatableFloat4Serializer.ReadAnimatableFloat4Data(reader);
            result.EmissiveColor = AnimatableFloat4Serializer.ReadAnimatableFloat4Data(reader);
            result.AmbientColor = AnimatableFloat4Serializer.ReadAnimatableFloat4Data(reader);
            result.Transparency = AnimatableFloatSerializer.ReadAnimatableFloatData(reader);

            return result;
        }

        /// <summary>
        /// Produces the same bytes as the Lambert overload for the same values; only the
        /// MaterialLook2 chunk id keeps the two types apart.
        /// </summary>
        private static void WriteMaterialData(BinaryWriter chunkWriter,
                                            Look2MaterialData materialData)
        {
            AnimatableFloat4Serializer.WriteAnimatableFloat4Data(chunkWriter, materialData.DiffuseColor);
            AnimatableFloat4Serializer.WriteAnimatableFloat4Data(chunkWriter, materialData.EmissiveColor);
            AnimatableFloat4Serializer.WriteAnimatableFloat4Data(chunkWriter, materialData.AmbientColor);
            AnimatableFloatSerializer.WriteAnimatableFloatData(chunkWriter, materialData.Transparency);
        }

        /// <summary>
        /// Mirrors the Look2 write overload: name, three colors, transparency.
        /// </summary>
        private static Look2MaterialData ReadLook2MaterialData(BinaryReader reader)
        {
            var result = new Look2MaterialData();

            result.Name = reader.ReadString();

            result.DiffuseColor = AnimatableFloat4Serializer.ReadAnimatableFloat4Data(reader);
            result.EmissiveColor = AnimatableFloat4Serializer.ReadAnimatableFloat4Data(reader);
            result.AmbientColor = AnimatableFloat4Serializer.ReadAnimatableFloat4Data(reader);
            result.Transparency = AnimatableFloatSerializer.ReadAnimatableFloatData(reader);

            return result;
        }

        /// <summary>
        /// This is the smallest body: after the name only the diffuse float4 is written. A Matte
        /// chunk body is therefore the length-prefixed name string, one animatable float4, and then
        /// the five texture entries.
        /// </summary>
        private static void WriteMaterialData(BinaryWriter chunkWriter,
                                            MatteMaterialData materialData)
        {
            AnimatableFloat4Serializer.WriteAnimatableFloat4Data(chunkWriter, materialData.DiffuseColor);
        }

        /// <summary>
        /// Reads the name and the diffuse color only.
        /// </summary>
        private static MatteMaterialData ReadMatteMaterialData(BinaryReader reader)
        {
            var result = new MatteMaterialData();

            result.Name = reader.ReadString();

            result.DiffuseColor = AnimatableFloat4Serializer.ReadAnimatableFloat4Data(reader);

            return result;
        }

        /// <summary>
        /// The metallic paint body starts with two bools, flakes then clear coat highlight,
        /// followed by two float4 colors and six floats. A new field must be added at the same
        /// position in ReadMetallicPaintMaterialData, or every later value is read from the wrong
        /// bytes.
        /// </summary>
        private static void WriteMaterialData(BinaryWriter chunkWriter,
                                            MetallicPaintMaterialData materialData)
        {
            chunkWriter.Write(materialData.EnableFlakes);
            chunkWriter.Write(materialData.ShowClearCoatHighlight);

            AnimatableFloat4Serializer.WriteAnimatableFloat4Data(chunkWriter, materialData.BaseColor);
            AnimatableFloat4Serializer.WriteAnimatableFloat4Data(chunkWriter, materialData.MetalColor);
            AnimatableFloatSerializer.WriteAnimatableFloatData(chunkWriter, materialData.ClearCoat);
            AnimatableFloatSerializer.WriteAnimatableFloatData(chunkWriter, materialData.ClearCoatRoughness);
            AnimatableFloatSerializer.WriteAnimatableFloatData(chunkWriter, materialData.MetalRoughness);
            AnimatableFloatSerializer.WriteAnimatableFloatData(chunkWriter, materialData.MetalCoverage);
            AnimatableFloatSerializer.WriteAnimatableFloatData(chunkWriter, materialData.MetalDistribution);
            AnimatableFloatSerializer.WriteAnimatableFloatData(chunkWriter, materialData.MetalFlakeAngleDistribution);
        }

        /// <summary>
        /// Reads both bools before the colors, matching the write overload.
        /// </summary>
        private static MetallicPaintMaterialData ReadMetallicPaintMaterialData(BinaryReader reader)
        {
            var result = new MetallicPaintMaterialData();

            result.Name = reader.ReadString();

            result.EnableFlakes = reader.ReadBoolean();
            result.ShowClearCoatHighlight = reader.ReadBoolean();

            result.BaseColor = AnimatableFloat4Serializer.ReadAnimatableFloat4Data(reader);
            result.MetalColor = AnimatableFloat4Serializer.ReadAnimatableFloat4Data(reader);
            result.ClearCoat = AnimatableFloatSerializer.ReadAnimatableFloatData(reader);
            result.ClearCoatRoughness = AnimatableFloatSerializer.ReadAnimatableFloatData(reader);
            result.MetalRoughness = AnimatableFloatSerializer.ReadAnimatableFloatData(reader);
            result.MetalCoverage = AnimatableFloatSerializer.ReadAnimatableFloatData(reader);
            result.MetalDistribution = AnimatableFloatSerializer.ReadAnimatableFloatData(reader);
            result.MetalFlakeAngleDistribution = AnimatableFloatSerializer.ReadAnimatableFloatData(reader);

            return result;
        }

        /// <summary>
        /// The Metal body is a specular float4, a roughness float and an index of refraction float.
        /// </summary>
        private static void WriteMaterialData(BinaryWriter chunkWriter,
                                            MetalMaterialData materialData)
        {
            AnimatableFloat4Serializer.WriteAnimatableFloat4Data(chunkWriter, materialData.SpecularColor);
            AnimatableFloatSerializer.WriteAnimatableFloatData(chunkWriter, materialData.Roughness);
            AnimatableFloatSerializer.WriteAnimatableFloatData(chunkWriter, materialData.IndexOfRefraction);
        }

        /// <summary>
        /// Mirrors the Metal write overload.
        /// </summary>
        private static MetalMaterialData ReadMetalMaterialData(BinaryReader reader)
        {
            var result = new MetalMaterialData();

            result.Name = reader.ReadString();

            result.SpecularColor = AnimatableFloat4Serializer.ReadAnimatableFloat4Data(reader);
            result.Roughness = AnimatableFloatSerializer.ReadAnimatableFloatData(reader);
            result.IndexOfRefraction = AnimatableFloatSerializer.ReadAnimatableFloatData(reader);

            return result;
        }

        /// <summary>
        /// The Paint body is the highlight flag, a diffuse float4, and the clear coat and clear
        /// coat roughness floats. It shares the clear coat fields with metallic paint but not their
        /// position in the stream.
        /// </summary>
        private static void WriteMaterialData(BinaryWriter chunkWriter,
                                            PaintMaterialData materialData)
        {
            chunkWriter.Write(materialData.ShowClearCoatHighlight);

            AnimatableFloat4Serializer.WriteAnimatableFloat4Data(chunkWriter, materialData.DiffuseColor);
            AnimatableFloatSerializer.WriteAnimatableFloatData(chunkWriter, materialData.ClearCoat);
            AnimatableFloatSerializer.WriteAnimatableFloatData(chunkWriter, materialData.ClearCoatRoughness);
        }

        /// <summary>
        /// Mirrors the Paint write overload.
        /// </summary>
        private static PaintMaterialData ReadPaintMaterialData(BinaryReader reader)
        {
            var result = new PaintMaterialData();

            result.Name = reader.ReadString();

            result.ShowClearCoatHighlight = reader.ReadBoolean();

            result.DiffuseColor = AnimatableFloat4Serializer.ReadAnimatableFloat4Data(reader);
            result.ClearCoat = AnimatableFloatSerializer.ReadAnimatableFloatData(reader);
            result.ClearCoatRoughness = AnimatableFloatSerializer.ReadAnimatableFloatData(reader);

            return result;
        }

        /// <summary>
        /// The Phong body holds five float4 colors (diffuse, specular, emissive, ambient,
        /// reflection) and then the transparency and shininess floats.
        /// </summary>
        private static void WriteMaterialData(BinaryWriter chunkWriter,
                                            PhongMaterialData materialData)
        {
            AnimatableFloat4Serializer.WriteAnimatableFloat4Data(chunkWriter, materialData.DiffuseColor);
            AnimatableFloat4Serializer.WriteAnimatableFloat4Data(chunkWriter, materialData.SpecularColor);
            AnimatableFloat4Serializer.WriteAnimatableFloat4Data(chunkWriter, materialData.EmissiveColor);
            AnimatableFloat4Serializer.WriteAnimatableFloat4Data(chunkWriter, materialData.AmbientColor);
            AnimatableFloat4Serializer.WriteAnimatableFloat4Data(chunkWriter, materialData.ReflectionColor);
            AnimatableFloatSerializer.WriteAnimatableFloatData(chunkWriter, materialData.Transparency);
            AnimatableFloatSerializer.WriteAnimatableFloatData(chunkWriter, materialData.Shininess);
        }

        /// <summary>
        /// Mirrors the Phong write overload.
        /// </summary>
        private static PhongMaterialData ReadPhongMaterialData(BinaryReader reader)
        {
            var result = new PhongMaterialData();

            result.Name = reader.ReadString();

            result.DiffuseColor = AnimatableFloat4Serializer.ReadAnimatableFloat4Data(reader);
            result.SpecularColor = AnimatableFloat4Serializer.ReadAnimatableFloat4Data(reader);
            result.EmissiveColor = AnimatableFloat4Serializer.ReadAnimatableFloat4Data(reader);
            result.AmbientColor = AnimatableFloat4Serializer.ReadAnimatableFloat4Data(reader);
            result.ReflectionColor = AnimatableFloat4Serializer.ReadAnimatableFloat4Data(reader);
            result.Transparency = AnimatableFloatSerializer.ReadAnimatableFloatData(reader);
            result.Shininess = AnimatableFloatSerializer.ReadAnimatableFloatData(reader);

            return result;
        }

        /// <summary>
        /// The Plastic body holds three float4 values (diffuse, transmission, diffuse transmission)
        /// and then three floats (roughness, specularity, index of refraction).
        /// </summary>
        private static void WriteMaterialData(BinaryWriter chunkWriter,
                                            PlasticMaterialData materialData)
        {
            AnimatableFloat4Serializer.WriteAnimatableFloat4Data(chunkWriter, materialData.DiffuseColor);
            AnimatableFloat4Serializer.WriteAnimatableFloat4Data(chunkWriter, materialData.Transmission);
            AnimatableFloat4Serializer.WriteAnimatableFloat4Data(chunkWriter, materialData.DiffuseTransmission);
            AnimatableFloatSerializer.WriteAnimatableFloatData(chunkWriter, materialData.Roughness);
            AnimatableFloatSerializer.WriteAnimatableFloatData(chunkWriter, materialData.Specularity);
            AnimatableFloatSerializer.WriteAnimatableFloatData(chunkWriter, materialData.IndexOfRefraction);
        }

        /// <summary>
        /// Mirrors the Plastic write overload.
        /// </summary>
        private static PlasticMaterialData ReadPlasticMaterialData(BinaryReader reader)
        {
            var result = new PlasticMaterialData();

            result.Name = reader.ReadString();

            result.DiffuseColor = AnimatableFloat4Serializer.ReadAnimatableFloat4Data(reader);
            result.Transmission = AnimatableFloat4Serializer.ReadAnimatableFloat4Data(reader);
            result.DiffuseTransmission = AnimatableFloat4Serializer.ReadAnimatableFloat4Data(reader);
            result.Roughness = AnimatableFloatSerializer.ReadAnimatableFloatData(reader);
            result.Specularity = AnimatableFloatSerializer.ReadAnimatableFloatData(reader);
            result.IndexOfRefraction = AnimatableFloatSerializer.ReadAnimatableFloatData(reader);

            return result;
        }

        /// <summary>
        /// The X-ray body is one float4 color after the name.
        /// </summary>
        private static void WriteMaterialData(BinaryWriter chunkWriter,
                                            XRayMaterialData materialData)
        {
            AnimatableFloat4Serializer.WriteAnimatableFloat4Data(chunkWriter, materialData.Color);
        }

        /// <summary>
        /// Mirrors the XRay write overload.
        /// </summary>
        private static XRayMaterialData ReadXRayMaterialData(BinaryReader reader)
        {
            var result = new XRayMaterialData();

            result.Name = reader.ReadString();

            result.Color = AnimatableFloat4Serializer.ReadAnimatableFloat4Data(reader);

            return result;
        }

        /// <summary>
        /// Writes the five texture slots of any material type into the chunk body, each under its
        /// own texture chunk id. All five slots are passed on every time, whatever their values, so
        /// the reader can call ReadTextureData for all five in a fixed order. The asset directory
        /// path is handed through unchanged for each slot.
        /// </summary>
        private static void WriteTextureChunkData(BinaryWriter chunkWriter,
                                    MaterialData materialData,
                                    string assetDirectoryPath)
        {
            TextureDataSerializer.WriteTextureData(chunkWriter, ChunkData.ChunkIds.TextureAnisotropic, materialData.AnisotropicTextureData, assetDirectoryPath);
            TextureDataSerializer.WriteTextureData(chunkWriter, ChunkData.ChunkIds.TextureBump, materialData.BumpTextureData, assetDirectoryPath);
            TextureDataSerializer.WriteTextureData(chunkWriter, ChunkData.ChunkIds.TextureDiffuse, materialData.DiffuseTextureData, assetDirectoryPath);
            TextureDataSerializer.WriteTextureData(chunkWriter, ChunkData.ChunkIds.TextureSpecular, materialData.SpecularTextureData, assetDirectoryPath);
            TextureDataSerializer.WriteTextureData(chunkWriter, ChunkData.ChunkIds.TextureTransparency, materialData.TransparencyTextureData, assetDirectoryPath);
        }
    }
}
