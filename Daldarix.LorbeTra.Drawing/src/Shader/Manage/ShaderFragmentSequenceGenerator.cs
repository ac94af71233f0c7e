/*
 * Builds ordered lists of named fragment invocations, each name assembled from a prefix, an enum
 * value's name and "_fn", with string arguments such as channel, light or plane indices. A
 * material shader goes through three stages: vertex transform and texture coordinate generation,
 * paired varying entries, then pixel work picked by the material. Image conversions become a
 * compute sequence of read, single-bit conversions and write. A fixed default sequence covers the
 * remaining case. All entries are created by the two private helpers, so every entry shares the
 * same pass type.
 */
using System;
using System.Collections.Generic;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.Image.TextureImageConversion;
using Daldarix.LorbeTra.Drawing.Shader.Base;
using Daldarix.LorbeTra.Drawing.Shader.Interfaces;

namespace Daldarix.LorbeTra.Drawing.Shader.Manage
{
    /// <summary>
    /// Chooses the fragments of the shader library (the functions of allshaders.fx, named
    /// Something_fn) that make up a shader. The vertex stage transforms the vertex and hands one
    /// varying each for position, normal and every generated texture coordinate channel to the
    /// pixel stage, which reads them back in the same order. The pixel stage then runs a post
    /// processing filter, a special output, or the texture lookups, lighting model and lights of
    /// the material, and writes the colour. Every fragment goes into the one primary pass.
    /// </summary>
    public class ShaderFragmentSequenceGenerator : IShaderFragmentSequenceGenerator
    {
        public FragmentSequence GenerateFragmentSequence(ShaderDescription description)
        {
            var sequence = new FragmentSequence();
            MaterialDescription material = description.MaterialDescription;

            // The camera type's enum name selects the transform fragment, so a Perspective value
            // yields "TransformPosition_Perspective_fn".
            Add(sequence.VertexFragments, "TransformPosition_" + description.CameraType + "_fn");
            Add(sequence.VertexFragments, "TransformNormal_fn");
            if (description.NumberOfClippingPlanes > 0)
            {
                // The plane count is passed as the argument; with zero planes no clipping fragment
                // is added.
                Add(sequence.VertexFragments, "ClipPlanes_fn", description.NumberOfClippingPlanes.ToString());
            }

            // Position and normal, then the texture coordinate channels.
            int varyingCount = 2;
            // The argument is the array index, so disabled channels leave gaps: with channel 0 set
            // to None and channel 1 set to a generation G, only "TexCoordGen_G_fn" with argument
            // "1" is added and varyingCount becomes 3.
            for (int channel = 0; channel < description.TextureCoordinateGenerationChannels.Length; channel++)
            {
                TextureCoordinateGenerationEnum generation = description.TextureCoordinateGenerationChannels[channel];
                if (generation != TextureCoordinateGenerationEnum.None)
                {
                    Add(sequence.VertexFragments, "TexCoordGen_" + generation + "_fn", channel.ToString());
                    varyingCount++;
                }
            }

            // Each pair uses the same 0 type and stores no index, so only the order of entries
            // matches a write to its read.
            for (int varying = 0; varying < varyingCount; varying++)
            {
                AddVarying(sequence.VertexFragments, SpecialFragmentType.VaryingWrite0);
                AddVarying(sequence.PixelFragments, SpecialFragmentType.VaryingRead0);
            }

            // Only one branch runs: a post-process filter wins over a special output, which wins
            // over the texture lookups, lighting and lights.
            if (material.PostProcessFilter != MaterialDescription.PostProcessFilterEnum.None)
            {
                Add(sequence.PixelFragments, "PostProcess_" + material.PostProcessFilter + "_fn");
            }
            else if (material.SpecialOutput != MaterialDescription.SpecialOutputEnum.None)
            {
                Add(sequence.PixelFragments, "SpecialOutput_" + material.SpecialOutput + "_fn");
            }
            else
            {
                // The lookups are added in this fixed order, each only when its Enable bit is set.
                AddLookup(sequence, "DiffuseMap", description.DiffuseMapLookup, description.DiffuseMapLookupChannel);
                AddLookup(sequence, "SpecularMap", description.SpecularMapLookup, description.SpecularMapLookupChannel);
                AddLookup(sequence, "MetallicMap", description.MetallicMapLookup, description.MetallicMapLookupChannel);
                AddLookup(sequence, "RoughnessMap", description.RoughnessMapLookup, description.RoughnessMapLookupChannel);
                AddLookup(sequence, "TransparencyMap", description.TransparencyMapLookup, description.TransparencyMapLookupChannel);
                AddLookup(sequence, "DecalTransparencyMap", description.DecalTransparencyMapLookup, description.DecalTransparencyMapLookupChannel);
                AddLookup(sequence, "BumpMap", description.BumpMapLookup, description.BumpMapLookupChannel);
                AddLookup(sequence, "EmissiveMap", description.EmissiveMapLookup, description.EmissiveMapLookupChannel);

                Add(sequence.PixelFragments, "Lighting_" + material.LightingModel + "_fn");
                // Each light's fragment name combines its type and shadowing type, and its list
                // index is the argument.
                for (int light = 0; light < description.Lights.Count; light++)
                {
                    ShaderDescription.ShaderLightDescription lightDescription = description.Lights[light];
                    Add(sequence.PixelFragments, "Light_" + lightDescription.type + "_" + lightDescription.shadowingType + "_fn", light.ToString());
                }
            }

            // The alpha test follows whichever branch ran above.
            if (description.AlphaTestEnable)
            {
                // The invariant culture keeps the decimal point, so 0.5 becomes "0.5" and not
                // "0,5" under a comma-decimal locale.
                Add(sequence.PixelFragments, "AlphaTest_" + description.AlphaTestFunction + "_fn",
                    description.AlphaTestThreshold.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }

            Add(sequence.PixelFragments, "WriteColor_fn");
            sequence.MultiPassBlend = MultiPassBlendType.None;
            return sequence;
        }

        /// <summary>
        /// Reads the source texel, applies each requested conversion from the lowest flag up and
        /// writes the result.
        /// </summary>
        public FragmentSequence GenerateFragmentSequence(TextureMappingImageConversion conversion)
        {
            var sequence = new FragmentSequence();

            Add(sequence.ComputeFragments, "ReadSource_fn");
            // Enum.GetValues returns the values sorted by value; only nonzero single-bit values
            // pass the bits & (bits - 1) test. With flags 1, 2 and 4, a combined value 3, and
            // conversion 5, fragments are added for 1 and then 4, while 0 and 3 are skipped.
            foreach (TextureMappingImageConversion flag in Enum.GetValues(typeof(TextureMappingImageConversion)))
            {
                int bits = (int)flag;
                if (bits != 0 && (bits & (bits - 1)) == 0 && (conversion & flag) == flag)
                {
                    Add(sequence.ComputeFragments, "ImageConversion_" + flag + "_fn");
                }
            }
            Add(sequence.ComputeFragments, "WriteTarget_fn");

            return sequence;
        }

        /// <summary>
        /// Transforms the vertex and writes one plain colour.
        /// </summary>
        public FragmentSequence GenerateDefaultFragmentSequence()
        {
            // No normal, clipping, texture coordinates or varyings are set up here.
            var sequence = new FragmentSequence();
            Add(sequence.VertexFragments, "TransformPosition_Perspective_fn");
            Add(sequence.PixelFragments, "DefaultColor_fn");
            Add(sequence.PixelFragments, "WriteColor_fn");
            sequence.MultiPassBlend = MultiPassBlendType.None;
            return sequence;
        }

        private static void AddLookup(FragmentSequence sequence, string map, ShaderDescription.TextureLookupEnum lookup, int channel)
        {
            // Only the Enable bit is tested; other bits of the lookup value do not affect the
            // fragment chosen.
            if ((lookup & ShaderDescription.TextureLookupEnum.Enable) != 0)
            {
                Add(sequence.PixelFragments, "TextureLookup_" + map + "_fn", channel.ToString());
            }
        }

        /// <summary>
        /// Every entry is primary and not special; when no arguments are given, params supplies an
        /// empty array.
        /// </summary>
        private static void Add(List<FragmentEntry> fragments, string name, params string[] arguments)
        {
            fragments.Add(new FragmentEntry
            {
                PassType = FragmentEntryPassType.Primary,
                SpecialFragmentType = SpecialFragmentType.NotSpecial,
                Fragment = new FragmentInvocation { FragmentName = name, FragmentArguments = arguments }
            });
        }

        private static void AddVarying(List<FragmentEntry> fragments, SpecialFragmentType varying)
        {
            // Varying entries carry no fragment invocation, only their special type.
            fragments.Add(new FragmentEntry { PassType = FragmentEntryPassType.Primary, SpecialFragmentType = varying });
        }
    }
}
