/*
 * Defines a static table that pairs material properties on an exchange-side model with paths
 * inside a nested Look2 look description, together with the small converters some pairs need. The
 * static constructor fills a local list with entries grouped into plain Material values, shader
 * tweakables and several texture samplers, then stores it read-only behind ValueMappings. Each
 * entry holds an exchange path, a Look2 path, an optional default and an optional converter. The
 * converters derive from Look2ValueConverter: the first type argument matches their Look2-side
 * parameters and the second their exchange-side ones, with one override per direction. Several
 * entries target the same Look2 path and use converters that read or write a single component, so
 * one Float2, Float3 or Float4 Look2 value is split across, or built up from, several exchange
 * properties.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Scene.Types;
using Daldarix.Exchange.Scene.Types.Materials.Look2;
using TextureData = Daldarix.Exchange.Scene.Types.TextureData;

namespace Daldarix.ImportExport.Look2MaterialUtility
{
    /// <summary>
    /// A fixed table linking exchange material properties to Look2 look-description paths. Each
    /// entry gives a property path on each side, an optional default and an optional converter
    /// applied between the two.
    /// </summary>
    public static class Look2ValueMappings
    {
        /// <summary>
        /// Declared as IEnumerable so that it can later hold the read-only wrapper. As a static
        /// readonly field it may be reassigned only inside a static constructor, and the one below
        /// replaces this initial empty list with the filled table.
        /// </summary>
        private static readonly IEnumerable<Look2ValueMapping> valueMappings = new List<Look2ValueMapping>();
        /// <summary>
        /// Every read returns the same shared instance. The runtime runs the static constructor
        /// before the first access to any static member, so outside callers see the full table and
        /// never the empty initial list. The object behind it is a ReadOnlyCollection, so a caller
        /// that casts it to IList gets a NotSupportedException on Add or Remove.
        /// </summary>
        public static IEnumerable<Look2ValueMapping> ValueMappings => valueMappings;

        /// <summary>
        /// The runtime runs this once, after the field initialiser and before the first use of
        /// ValueMappings, and synchronises it across threads. If anything in here threw, the type
        /// would fail to initialise and every later access would raise TypeInitializationException.
        /// Entry construction therefore has to stay free of throwing code.
        /// </summary>
        static Look2ValueMappings()
        {
            // Entries are built in a local list and published once at the end. Several entries
            // share a Look2 path and differ only in the component their converter reads or writes.
            var mappings = new List<Look2ValueMapping>();

                     // The first path segment names the exchange material property. Look2 paths
                     // start at "look" and descend through nested elements.
                     mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] {"Name"},
                                      Look2ValuePath = new[] {"look", "LookParameters", "LookName"},
                                      DefaultValue = "Look2 Material"
                                  });

            // Colour entries use the gamma converter. The table's default values are given as-is,
            // with no conversion applied to them here.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] {"DiffuseColor", "DefaultValue"},
                                      Look2ValuePath = new[] {"look", "Material", "DiffuseColor"},
                                      DefaultValue = new Float4(0.8f, 0.8f, 0.8f, 1f),
                                      ValueConverter = new ColorGammaConverter()
                                  });

            // Ambient colour uses the same gamma converter as diffuse. Its default channels are
            // all 0 or 1, and Math.Pow maps both to themselves under either exponent, so this
            // default has the same value on both sides of the curve. The diffuse default does not:
            // a channel of 0.8 becomes about 0.904 toward the exchange side and about 0.612 toward
            // Look2.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] { "AmbientColor", "DefaultValue" },
                                      Look2ValuePath = new[] { "look", "Material", "AmbientColor" },
                                      DefaultValue = new Float4(0f, 0f, 0f, 1f),
                                      ValueConverter = new ColorGammaConverter()
                                  });

            // Emissive colour is curved like the other colours. Its strength lives in the separate
            // EmissiveIntensity entry further down, which sets no converter and so is not put
            // through the gamma curve.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] { "EmissiveColor", "DefaultValue" },
                                      Look2ValuePath = new[] { "look", "Material", "EmissiveColor" },
                                      DefaultValue = new Float4(0f, 0f, 0f, 1f),
                                      ValueConverter = new ColorGammaConverter()
                                  });

            // This is the plain Material specular colour. It is independent of the specularSampler
            // entries in the texture blocks below, which map a texture and its settings rather
            // than a colour.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] { "SpecularColor", "DefaultValue" },
                                      Look2ValuePath = new[] { "look", "Material", "SpecularColor" },
                                      DefaultValue = new Float4(0f, 0f, 0f, 1f),
                                      ValueConverter = new ColorGammaConverter()
                                  });

            // Absorption colour defaults to white with all four channels at 1, another fixed point
            // of the gamma curve. It is distinct from TransparencyAbsorptionDistance, which maps
            // to Transmissivity/Absorption further down.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] { "AbsorptionColor", "DefaultValue" },
                                      Look2ValuePath = new[] { "look", "Material", "AbsorptionColor" },
                                      DefaultValue = new Float4(1f, 1f, 1f, 1f),
                                      ValueConverter = new ColorGammaConverter()
                                  });

            // Shininess is a plain float with no converter. Nothing in this table checks its
            // range, so a value such as 200 or −5 is not clamped here. Its default is 30.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] { "Shininess", "DefaultValue" },
                                      Look2ValuePath = new[] { "look", "Material", "Shininess" },
                                      DefaultValue = 30f
                                  });

            // This is the Material transparency float. The TransparencyIsActive flag and the
            // transparencySampler texture entries sit on other Look2 paths, so setting one of them
            // does not set the others.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] { "Transparency", "DefaultValue" },
                                      Look2ValuePath = new[] { "look", "Material", "Transparency" },
                                      DefaultValue = 0f
                                  });

            // Emissive intensity defaults to 1 and sets no converter, so it is not gamma-curved
            // the way EmissiveColor is.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] { "EmissiveIntensity", "DefaultValue" },
                                      Look2ValuePath = new[] { "look", "Material", "EmissiveIntensity" },
                                      DefaultValue = 1f
                                  });

            // Flag entries such as this one use a single-segment exchange path, while the numeric
            // and colour entries above add a DefaultValue segment under the property name.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] { "EnableBlendAttributes" },
                                      Look2ValuePath = new[] { "look", "BlendAttributes", "IsActive" },
                                      DefaultValue = false,
                                  });

            // The source blend function sets no converter, and its default is the Look2BlendModes
            // member Src_Alpha. It sits under the same BlendAttributes element as the IsActive
            // flag of the entry above.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] { "SourceBlend" },
                                      Look2ValuePath = new[] { "look", "BlendAttributes", "SourceFunction" },
                                      DefaultValue = Look2BlendModes.Src_Alpha
                                  });

            // The destination blend function defaults to the Look2BlendModes member Zero and, like
            // the source entry, sets no converter.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] { "DestinationBlend" },
                                      Look2ValuePath = new[] { "look", "BlendAttributes", "DestinationFunction" },
                                      DefaultValue = Look2BlendModes.Zero
                                  });

            // This flag and the three entries after it all sit under one
            // Shader/ShaderTweakables/Reflection element and differ only in their last path
            // segment.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] { "ReflectionIsActive" },
                                      Look2ValuePath = new[] { "look", "Shader", "ShaderTweakables", "Reflection", "IsActive" },
                                      DefaultValue = false
                                  });


            // Reflectivity is a float under the same Reflection element. It defaults to 0.5 and
            // sets no converter.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] { "Reflectivity", "DefaultValue" },
                                      Look2ValuePath = new[] { "look", "Shader", "ShaderTweakables", "Reflection", "Reflectivity" },
                                      DefaultValue = 0.5f,
                                  });


            // This flag is inverted between the two sides by the negating converter. Its default
            // of true applies as written.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] { "ReflectionDistortedByBump" },
                                      Look2ValuePath = new[] { "look", "Shader", "ShaderTweakables", "Reflection", "DistortedByBump" },
                                      DefaultValue = true,
                                      ValueConverter = new NegateBooleanConverter()
                                  });

            // The exchange name ReflectionIsColored and the Look2 name ColoredReflection differ;
            // only the two paths given here tie them together. The default is false and there is
            // no converter, unlike the DistortedByBump flag just above.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] { "ReflectionIsColored" },
                                      Look2ValuePath = new[] { "look", "Shader", "ShaderTweakables", "Reflection", "ColoredReflection" },
                                      DefaultValue = false
                                  });

            // The Fresnel flag defaults to false and sits under its own Fresnel element, beside
            // the FresnelParameters entry below.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] { "FresnelIsActive" },
                                      Look2ValuePath = new[] { "look", "Shader", "ShaderTweakables", "Fresnel", "IsActive" },
                                      DefaultValue = false
                                  });

            // The Fresnel parameters are one whole Float3 with no converter, unlike the sampler
            // InputParameters below, which are split across three exchange floats. The default is
            // the Float3 (0.04, 0.96, 5).
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] { "FresnelParameters", "DefaultValue" },
                                      Look2ValuePath = new[] { "look", "Shader", "ShaderTweakables", "Fresnel", "FresnelParameters" },
                                      DefaultValue = new Float3(0.04f, 0.96f, 5f),
                                  });

            // The shader's transparency flag maps to Transmissivity/IsActive. The four entries
            // after it share that same Transmissivity element.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] { "TransparencyIsActive" },
                                      Look2ValuePath = new[] { "look", "Shader", "ShaderTweakables", "Transmissivity", "IsActive" },
                                      DefaultValue = false
                                  });

            // Index of refraction defaults to 1. No converter is set, so no range is enforced by
            // this table.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] { "IndexOfRefraction", "DefaultValue" },
                                      Look2ValuePath = new[] { "look", "Shader", "ShaderTweakables", "Transmissivity", "IndexOfRefraction" },
                                      DefaultValue = 1f,
                                  });

            // SingleSidedObject is a plain flag that defaults to false.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] { "TransparencySingleSided" },
                                      Look2ValuePath = new[] { "look", "Shader", "ShaderTweakables", "Transmissivity", "SingleSidedObject" },
                                      DefaultValue = false
                                  });

            // Surface thickness defaults to 5 and sets no converter.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] { "TransparencySurfaceThickness", "DefaultValue" },
                                      Look2ValuePath = new[] { "look", "Shader", "ShaderTweakables", "Transmissivity", "SurfaceThickness" },
                                      DefaultValue = 5f,
                                  });

            // The exchange name ends in Distance while the Look2 segment is only Absorption. This
            // is a float under Transmissivity, not the AbsorptionColor of the Material element.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] { "TransparencyAbsorptionDistance", "DefaultValue" },
                                      Look2ValuePath = new[] { "look", "Shader", "ShaderTweakables", "Transmissivity", "Absorption" },
                                      DefaultValue = 1f,
                                  });

            // The anisotropy flag defaults to false. The two entries below share its Anisotropy
            // element.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] { "AnisotropyIsActive" },
                                      Look2ValuePath = new[] { "look", "Shader", "ShaderTweakables", "Anisotropy", "IsActive" },
                                      DefaultValue = false
                                  });

            // The exchange property Anisotropy maps to the Look2 AnisotropyFactor and defaults to
            // 1.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] { "Anisotropy", "DefaultValue" },
                                      Look2ValuePath = new[] { "look", "Shader", "ShaderTweakables", "Anisotropy", "AnisotropyFactor" },
                                      DefaultValue = 1f,
                                  });

            // Anisotropy rotation sets no converter, unlike the sampler Rotation entries, which go
            // through RotationConverter's step from degrees to mirrored radians.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] { "AnisotropyRotationDegrees", "DefaultValue" },
                                      Look2ValuePath = new[] { "look", "Shader", "ShaderTweakables", "Anisotropy", "AnisotropyRotation" },
                                      DefaultValue = 0f,
                                  });

            // This Look2 integer is read through the env-mode converter, so only the value 1
            // yields an active texture.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] {"DiffuseTextureData", "IsActive"},
                                      Look2ValuePath = new[] {"look", "Shader", "ShaderTextures", "baseSampler", "IsActive"},
                                      ValueConverter = new EnvModeToEnableModulateConverter()
                                  });

            // The diffuse Source reads the baseSampler Filename through the path-to-URI converter.
            // It sets no default, and a relative URI on the exchange side is not written back into
            // Filename.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] {"DiffuseTextureData", "Source"},
                                      Look2ValuePath = new[] {"look", "Shader", "ShaderTextures", "baseSampler", "Filename"},
                                      ValueConverter = new FilePathToUriConverter()
                                  });

            // Rotation passes through the degree-to-radian converter, which mirrors the angle. See
            // the converter for a worked value.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] {"DiffuseTextureData", "Rotation"},
                                      Look2ValuePath = new[] {"look", "Shader", "ShaderTextures", "baseSampler", "Rotation"},
                                      ValueConverter = new RotationConverter(),
                                      DefaultValue = 0f
                                  });

            // TileS and TileT share the Scale value. The X and Y converters each touch one
            // component only.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] {"DiffuseTextureData", "TileS"},
                                      Look2ValuePath = new[] {"look", "Shader", "ShaderTextures", "baseSampler", "Scale"},
                                      ValueConverter = new Float2XConverter()
                                  });

            // TileT reads the Y component of the same Scale value that TileS reads as X. Neither
            // diffuse Tile entry sets a default, whereas the Tile entries of the transparency,
            // specular and bump samplers default to 1.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] {"DiffuseTextureData", "TileT"},
                                      Look2ValuePath = new[] {"look", "Shader", "ShaderTextures", "baseSampler", "Scale"},
                                      ValueConverter = new Float2YConverter()
                                  });

            // ShiftS is the X component of Translation and defaults to 0.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] {"DiffuseTextureData", "ShiftS"},
                                      Look2ValuePath = new[] {"look", "Shader", "ShaderTextures", "baseSampler", "Translation"},
                                      ValueConverter = new Float2XConverter(),
                                      DefaultValue = 0f
                                  });

            // ShiftT is the Y component of the same Translation value, so writing it back changes
            // only Y and leaves the ShiftS component in place.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] {"DiffuseTextureData", "ShiftT"},
                                      Look2ValuePath = new[] {"look", "Shader", "ShaderTextures", "baseSampler", "Translation"},
                                      ValueConverter = new Float2YConverter(),
                                      DefaultValue = 0f
                                  });

            // EnvMode goes through the same converter as IsActive. A stored 1 reads as true and
            // anything else as false, and false is written back as 0. The default is false.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] {"DiffuseTextureData", "EnableModulation"},
                                      Look2ValuePath = new[] {"look", "Shader", "ShaderTextures", "baseSampler", "EnvMode"},
                                      ValueConverter = new EnvModeToEnableModulateConverter(),
                                      DefaultValue = false
                                  });

            // Amplification, Saturation, OutputBlack and OutputWhite all read one Float4
            // Parameters value at indices 0, 1, 2 and 3. They are listed here in a different order
            // from their indices.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] {"DiffuseTextureData", "Amplification"},
                                      Look2ValuePath = new[] {"look", "Shader", "ShaderTextures", "baseSampler", "Parameters"},
                                      ValueConverter = new Float4SelectorConverter {Index = 0},
                                      DefaultValue = 1f
                                  });

            // OutputBlack takes component Z, index 2. It is listed before Saturation, but the
            // Index set here, not the list order, decides which component it uses.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] {"DiffuseTextureData", "OutputBlack"},
                                      Look2ValuePath = new[] {"look", "Shader", "ShaderTextures", "baseSampler", "Parameters"},
                                      ValueConverter = new Float4SelectorConverter {Index = 2},
                                      DefaultValue = 1f
                                  });

            // Saturation takes component Y, index 1, of the same Parameters value.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] {"DiffuseTextureData", "Saturation"},
                                      Look2ValuePath = new[] {"look", "Shader", "ShaderTextures", "baseSampler", "Parameters"},
                                      ValueConverter = new Float4SelectorConverter {Index = 1},
                                      DefaultValue = 1f
                                  });

            // OutputWhite takes component W, index 3, the last of the four Parameters slots.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] {"DiffuseTextureData", "OutputWhite"},
                                      Look2ValuePath = new[] {"look", "Shader", "ShaderTextures", "baseSampler", "Parameters"},
                                      ValueConverter = new Float4SelectorConverter {Index = 3},
                                      DefaultValue = 1f

                                  });
            // InputBlack, InputGamma and InputWhite share one Float3 InputParameters value at
            // indices 0, 1 and 2.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] {"DiffuseTextureData", "InputBlack"},
                                      Look2ValuePath = new[] {"look", "Shader", "ShaderTextures", "baseSampler", "InputParameters"},
                                      ValueConverter = new Float3SelectorConverter {Index = 0},
                                      DefaultValue = 0f
                                  });

            // InputGamma is component Y, index 1, of InputParameters, and defaults to 1.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] {"DiffuseTextureData", "InputGamma"},
                                      Look2ValuePath = new[] {"look", "Shader", "ShaderTextures", "baseSampler", "InputParameters"},
                                      ValueConverter = new Float3SelectorConverter {Index = 1},
                                      DefaultValue = 1f
                                  });

            // InputWhite is component Z, index 2, and defaults to 1.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] {"DiffuseTextureData", "InputWhite"},
                                      Look2ValuePath = new[] {"look", "Shader", "ShaderTextures", "baseSampler", "InputParameters"},
                                      ValueConverter = new Float3SelectorConverter {Index = 2},
                                      DefaultValue = 1f
                                  });

            // Wrap modes default to WRAP, which is also what the converter yields for unknown
            // integers.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] {"DiffuseTextureData", "AddressU"},
                                      Look2ValuePath = new[] {"look", "Shader", "ShaderTextures", "baseSampler", "WrapModeU"},
                                      ValueConverter = new TexAddressConverter(),
                                      DefaultValue = TextureData.AddressType.Wrap
                                  });

            // WrapModeV is mapped apart from WrapModeU, so the two axes can hold different modes.
            // Both use the same integer table in TexAddressConverter.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] {"DiffuseTextureData", "AddressV"},
                                      Look2ValuePath = new[] {"look", "Shader", "ShaderTextures", "baseSampler", "WrapModeV"},
                                      ValueConverter = new TexAddressConverter(),
                                      DefaultValue = TextureData.AddressType.Wrap
                                  });

            // Transparency mappings
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] { "TransparencyTextureData", "IsActive" },
                                      Look2ValuePath = new[] { "look", "Shader", "ShaderTextures", "transparencySampler", "IsActive" },
                                      ValueConverter = new EnvModeToEnableModulateConverter()
                                  });

            // Type is read with the env-mode converter, so the exchange flag is true only when the
            // stored value is 1.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] { "TransparencyTextureData", "UseDiffuseTextureSource" },
                                      Look2ValuePath = new[] { "look", "Shader", "ShaderTextures", "transparencySampler", "Type" },
                                      ValueConverter = new EnvModeToEnableModulateConverter()
                                  });

            // This flag sets no converter and defaults to true, unlike UseDiffuseTextureSource
            // above, which reads the integer Type through the env-mode converter.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] { "TransparencyTextureData", "UseDiffuseTextureSettings" },
                                      Look2ValuePath = new[] { "look", "Shader", "ShaderTextures", "transparencySampler", "SettingsFromBaseTexture" },
                                      DefaultValue = true
                                  });
            // The transparency texture file goes through the same path-to-URI converter as the
            // diffuse one, so only an absolute URI is written back.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] { "TransparencyTextureData", "Source" },
                                      Look2ValuePath = new[] { "look", "Shader", "ShaderTextures", "transparencySampler", "Filename" },
                                      ValueConverter = new FilePathToUriConverter()
                                  });

            // Rotation is in degrees on the Look2 side and mirrored radians on the exchange side,
            // as for the base sampler, and defaults to 0.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] { "TransparencyTextureData", "Rotation" },
                                      Look2ValuePath = new[] { "look", "Shader", "ShaderTextures", "transparencySampler", "Rotation" },
                                      ValueConverter = new RotationConverter(),
                                      DefaultValue = 0f
                                  });

            // TileS is the X component of this sampler's Scale and defaults to 1.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] { "TransparencyTextureData", "TileS" },
                                      Look2ValuePath = new[] { "look", "Shader", "ShaderTextures", "transparencySampler", "Scale" },
                                      ValueConverter = new Float2XConverter(),
                                      DefaultValue = 1f
                                  });

            // TileT is the Y component of the same Scale, also defaulting to 1.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] { "TransparencyTextureData", "TileT" },
                                      Look2ValuePath = new[] { "look", "Shader", "ShaderTextures", "transparencySampler", "Scale" },
                                      ValueConverter = new Float2YConverter(),
                                      DefaultValue = 1f
                                  });

            // ShiftS is the X component of Translation and defaults to 0.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] { "TransparencyTextureData", "ShiftS" },
                                      Look2ValuePath = new[] { "look", "Shader", "ShaderTextures", "transparencySampler", "Translation" },
                                      ValueConverter = new Float2XConverter(),
                                      DefaultValue = 0f
                                  });

            // ShiftT writes back only the Y component of Translation and defaults to 0.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] { "TransparencyTextureData", "ShiftT" },
                                      Look2ValuePath = new[] { "look", "Shader", "ShaderTextures", "transparencySampler", "Translation" },
                                      ValueConverter = new Float2YConverter(),
                                      DefaultValue = 0f
                                  });

            // EnableModulation reads EnvMode, which counts as true only when it equals 1.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] { "TransparencyTextureData", "EnableModulation" },
                                      Look2ValuePath = new[] { "look", "Shader", "ShaderTextures", "transparencySampler", "EnvMode" },
                                      ValueConverter = new EnvModeToEnableModulateConverter(),
                                      DefaultValue = false
                                  });

            // Amplification is component X, index 0, of this sampler's own Parameters value, which
            // is separate from the base sampler's.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] { "TransparencyTextureData", "Amplification" },
                                      Look2ValuePath = new[] { "look", "Shader", "ShaderTextures", "transparencySampler", "Parameters" },
                                      ValueConverter = new Float4SelectorConverter { Index = 0 },
                                      DefaultValue = 1f
                                  });

            // OutputBlack is component Z, index 2.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] { "TransparencyTextureData", "OutputBlack" },
                                      Look2ValuePath = new[] { "look", "Shader", "ShaderTextures", "transparencySampler", "Parameters" },
                                      ValueConverter = new Float4SelectorConverter { Index = 2 },
                                      DefaultValue = 1f
                                  });

            // Saturation is component Y, index 1.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] { "TransparencyTextureData", "Saturation" },
                                      Look2ValuePath = new[] { "look", "Shader", "ShaderTextures", "transparencySampler", "Parameters" },
                                      ValueConverter = new Float4SelectorConverter { Index = 1 },
                                      DefaultValue = 1f
                                  });

            // OutputWhite is component W, index 3.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] { "TransparencyTextureData", "OutputWhite" },
                                      Look2ValuePath = new[] { "look", "Shader", "ShaderTextures", "transparencySampler", "Parameters" },
                                      ValueConverter = new Float4SelectorConverter { Index = 3 },
                                      DefaultValue = 1f

                                  });
            // InputBlack is component X, index 0, of InputParameters. It defaults to 0, while the
            // other two input values default to 1.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] { "TransparencyTextureData", "InputBlack" },
                                      Look2ValuePath = new[] { "look", "Shader", "ShaderTextures", "transparencySampler", "InputParameters" },
                                      ValueConverter = new Float3SelectorConverter { Index = 0 },
                                      DefaultValue = 0f
                                  });

            // InputGamma is component Y, index 1.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] { "TransparencyTextureData", "InputGamma" },
                                      Look2ValuePath = new[] { "look", "Shader", "ShaderTextures", "transparencySampler", "InputParameters" },
                                      ValueConverter = new Float3SelectorConverter { Index = 1 },
                                      DefaultValue = 1f
                                  });

            // InputWhite is component Z, index 2.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] { "TransparencyTextureData", "InputWhite" },
                                      Look2ValuePath = new[] { "look", "Shader", "ShaderTextures", "transparencySampler", "InputParameters" },
                                      ValueConverter = new Float3SelectorConverter { Index = 2 },
                                      DefaultValue = 1f
                                  });

            // AddressU goes through the wrap-mode converter, so a stored 0 or an unknown integer
            // reads as Wrap.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] { "TransparencyTextureData", "AddressU" },
                                      Look2ValuePath = new[] { "look", "Shader", "ShaderTextures", "transparencySampler", "WrapModeU" },
                                      ValueConverter = new TexAddressConverter(),
                                      DefaultValue = TextureData.AddressType.Wrap
                                  });

            // AddressV is the V-axis counterpart of the entry above and is converted the same way.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] { "TransparencyTextureData", "AddressV" },
                                      Look2ValuePath = new[] { "look", "Shader", "ShaderTextures", "transparencySampler", "WrapModeV" },
                                      ValueConverter = new TexAddressConverter(),
                                      DefaultValue = TextureData.AddressType.Wrap
                                  });

            // Specular mappings
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] { "SpecularTextureData", "IsActive" },
                                      Look2ValuePath = new[] { "look", "Shader", "ShaderTextures", "specularSampler", "IsActive" },
                                      ValueConverter = new EnvModeToEnableModulateConverter()
                                  });

            // As for the transparency sampler, the integer Type reads as true only when it equals
            // 1, and false is written back as 0.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] { "SpecularTextureData", "UseDiffuseTextureSource" },
                                      Look2ValuePath = new[] { "look", "Shader", "ShaderTextures", "specularSampler", "Type" },
                                      ValueConverter = new EnvModeToEnableModulateConverter()
                                  });

            // SettingsFromBaseTexture is a plain flag here too, defaulting to true with no
            // converter.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] { "SpecularTextureData", "UseDiffuseTextureSettings" },
                                      Look2ValuePath = new[] { "look", "Shader", "ShaderTextures", "specularSampler", "SettingsFromBaseTexture" },
                                      DefaultValue = true
                                  });
            // The specular texture file is converted to a URI in the same way as for the other
            // samplers.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] { "SpecularTextureData", "Source" },
                                      Look2ValuePath = new[] { "look", "Shader", "ShaderTextures", "specularSampler", "Filename" },
                                      ValueConverter = new FilePathToUriConverter()
                                  });

            // Specular rotation is in degrees on the Look2 side and mirrored radians on the
            // exchange side.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] { "SpecularTextureData", "Rotation" },
                                      Look2ValuePath = new[] { "look", "Shader", "ShaderTextures", "specularSampler", "Rotation" },
                                      ValueConverter = new RotationConverter(),
                                      DefaultValue = 0f
                                  });

            // Specular TileS is X of Scale and defaults to 1.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] { "SpecularTextureData", "TileS" },
                                      Look2ValuePath = new[] { "look", "Shader", "ShaderTextures", "specularSampler", "Scale" },
                                      ValueConverter = new Float2XConverter(),
                                      DefaultValue = 1f
                                  });

            // Specular TileT is Y of the same Scale and defaults to 1.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] { "SpecularTextureData", "TileT" },
                                      Look2ValuePath = new[] { "look", "Shader", "ShaderTextures", "specularSampler", "Scale" },
                                      ValueConverter = new Float2YConverter(),
                                      DefaultValue = 1f
                                  });

            // Specular ShiftS is X of Translation and defaults to 0.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] { "SpecularTextureData", "ShiftS" },
                                      Look2ValuePath = new[] { "look", "Shader", "ShaderTextures", "specularSampler", "Translation" },
                                      ValueConverter = new Float2XConverter(),
                                      DefaultValue = 0f
                                  });

            // Specular ShiftT is Y of Translation and defaults to 0.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] { "SpecularTextureData", "ShiftT" },
                                      Look2ValuePath = new[] { "look", "Shader", "ShaderTextures", "specularSampler", "Translation" },
                                      ValueConverter = new Float2YConverter(),
                                      DefaultValue = 0f
                                  });

            // Specular EnableModulation reads EnvMode and is true only for a stored 1.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] { "SpecularTextureData", "EnableModulation" },
                                      Look2ValuePath = new[] { "look", "Shader", "ShaderTextures", "specularSampler", "EnvMode" },
                                      ValueConverter = new EnvModeToEnableModulateConverter(),
                                      DefaultValue = false
                                  });

            // Amplification is component X, index 0, of the specular Parameters.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] { "SpecularTextureData", "Amplification" },
                                      Look2ValuePath = new[] { "look", "Shader", "ShaderTextures", "specularSampler", "Parameters" },
                                      ValueConverter = new Float4SelectorConverter { Index = 0 },
                                      DefaultValue = 1f
                                  });

            // OutputBlack is component Z, index 2.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] { "SpecularTextureData", "OutputBlack" },
                                      Look2ValuePath = new[] { "look", "Shader", "ShaderTextures", "specularSampler", "Parameters" },
                                      ValueConverter = new Float4SelectorConverter { Index = 2 },
                                      DefaultValue = 1f
                                  });

            // Saturation is component Y, index 1.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] { "SpecularTextureData", "Saturation" },
                                      Look2ValuePath = new[] { "look", "Shader", "ShaderTextures", "specularSampler", "Parameters" },
                                      ValueConverter = new Float4SelectorConverter { Index = 1 },
                                      DefaultValue = 1f
                                  });

            // OutputWhite is component W, index 3.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] { "SpecularTextureData", "OutputWhite" },
                                      Look2ValuePath = new[] { "look", "Shader", "ShaderTextures", "specularSampler", "Parameters" },
                                      ValueConverter = new Float4SelectorConverter { Index = 3 },
                                      DefaultValue = 1f

                                  });
            // InputBlack is component X, index 0, of the specular InputParameters, defaulting to
            // 0.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] { "SpecularTextureData", "InputBlack" },
                                      Look2ValuePath = new[] { "look", "Shader", "ShaderTextures", "specularSampler", "InputParameters" },
                                      ValueConverter = new Float3SelectorConverter { Index = 0 },
                                      DefaultValue = 0f
                                  });

            // InputGamma is component Y, index 1, defaulting to 1.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] { "SpecularTextureData", "InputGamma" },
                                      Look2ValuePath = new[] { "look", "Shader", "ShaderTextures", "specularSampler", "InputParameters" },
                                      ValueConverter = new Float3SelectorConverter { Index = 1 },
                                      DefaultValue = 1f
                                  });

            // InputWhite is component Z, index 2, defaulting to 1.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] { "SpecularTextureData", "InputWhite" },
                                      Look2ValuePath = new[] { "look", "Shader", "ShaderTextures", "specularSampler", "InputParameters" },
                                      ValueConverter = new Float3SelectorConverter { Index = 2 },
                                      DefaultValue = 1f
                                  });

            // Specular AddressU uses the wrap-mode integer table and defaults to Wrap.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] { "SpecularTextureData", "AddressU" },
                                      Look2ValuePath = new[] { "look", "Shader", "ShaderTextures", "specularSampler", "WrapModeU" },
                                      ValueConverter = new TexAddressConverter(),
                                      DefaultValue = TextureData.AddressType.Wrap
                                  });

            // Specular AddressV uses the same table and defaults to Wrap.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] { "SpecularTextureData", "AddressV" },
                                      Look2ValuePath = new[] { "look", "Shader", "ShaderTextures", "specularSampler", "WrapModeV" },
                                      ValueConverter = new TexAddressConverter(),
                                      DefaultValue = TextureData.AddressType.Wrap
                                  });

            // Bump Map mappings
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] { "BumpTextureData", "IsActive" },
                                      Look2ValuePath = new[] { "look", "Shader", "ShaderTextures", "bumpSampler", "IsActive" },
                                      ValueConverter = new EnvModeToEnableModulateConverter()
                                  });

            // For the bump sampler too, Type reads as true only when it equals 1.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] { "BumpTextureData", "UseDiffuseTextureSource" },
                                      Look2ValuePath = new[] { "look", "Shader", "ShaderTextures", "bumpSampler", "Type" },
                                      ValueConverter = new EnvModeToEnableModulateConverter()
                                  });

            // Bump SettingsFromBaseTexture is a plain flag, defaulting to true.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] { "BumpTextureData", "UseDiffuseTextureSettings" },
                                      Look2ValuePath = new[] { "look", "Shader", "ShaderTextures", "bumpSampler", "SettingsFromBaseTexture" },
                                      DefaultValue = true
                                  });
            // The bump texture file is converted to a URI as for the other samplers.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] { "BumpTextureData", "Source" },
                                      Look2ValuePath = new[] { "look", "Shader", "ShaderTextures", "bumpSampler", "Filename" },
                                      ValueConverter = new FilePathToUriConverter()
                                  });

            // Bump rotation is converted from degrees to mirrored radians and back, with a default
            // of 0.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] { "BumpTextureData", "Rotation" },
                                      Look2ValuePath = new[] { "look", "Shader", "ShaderTextures", "bumpSampler", "Rotation" },
                                      ValueConverter = new RotationConverter(),
                                      DefaultValue = 0f
                                  });

            // Bump TileS is X of Scale and defaults to 1.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] { "BumpTextureData", "TileS" },
                                      Look2ValuePath = new[] { "look", "Shader", "ShaderTextures", "bumpSampler", "Scale" },
                                      ValueConverter = new Float2XConverter(),
                                      DefaultValue = 1f
                                  });

            // Bump TileT is Y of Scale and defaults to 1.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] { "BumpTextureData", "TileT" },
                                      Look2ValuePath = new[] { "look", "Shader", "ShaderTextures", "bumpSampler", "Scale" },
                                      ValueConverter = new Float2YConverter(),
                                      DefaultValue = 1f
                                  });

            // Bump ShiftS is X of Translation and defaults to 0.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] { "BumpTextureData", "ShiftS" },
                                      Look2ValuePath = new[] { "look", "Shader", "ShaderTextures", "bumpSampler", "Translation" },
                                      ValueConverter = new Float2XConverter(),
                                      DefaultValue = 0f
                                  });

            // Bump ShiftT is Y of Translation and defaults to 0.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] { "BumpTextureData", "ShiftT" },
                                      Look2ValuePath = new[] { "look", "Shader", "ShaderTextures", "bumpSampler", "Translation" },
                                      ValueConverter = new Float2YConverter(),
                                      DefaultValue = 0f
                                  });

            // The bump sampler keeps its height in BumpHeight rather than Parameters. The
            // absolute-value converter drops the sign in the exchange direction only.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] { "BumpTextureData", "Amplification" },
                                      Look2ValuePath = new[] { "look", "Shader", "ShaderTextures", "bumpSampler", "BumpHeight" },
                                      ValueConverter = new FloatAbsoluteValueConverter(),
                                      DefaultValue = 1f
                                  });


            // Unlike the other samplers, the bump block maps no EnvMode, Parameters or
            // InputParameters path; its only amplification value is the BumpHeight entry above.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] { "BumpTextureData", "AddressU" },
                                      Look2ValuePath = new[] { "look", "Shader", "ShaderTextures", "bumpSampler", "WrapModeU" },
                                      ValueConverter = new TexAddressConverter(),
                                      DefaultValue = TextureData.AddressType.Wrap
                                  });

            // Bump AddressV is converted by the same wrap-mode table as AddressU.
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] { "BumpTextureData", "AddressV" },
                                      Look2ValuePath = new[] { "look", "Shader", "ShaderTextures", "bumpSampler", "WrapModeV" },
                                      ValueConverter = new TexAddressConverter(),
                                      DefaultValue = TextureData.AddressType.Wrap
                                  });

            // Flakes mapping
            mappings.Add(new Look2ValueMapping
                                  {
                                      ExchangePropertyPath = new[] { "EnableFlakes" },
                                      Look2ValuePath = new[] { "look", "Shader", "ShaderTextures", "flakeSampler", "IsActive" },
                                      DefaultValue = false
                                  });
            // The flake size is copied without conversion and defaults to 50.
            mappings.Add(new Look2ValueMapping
                {
                    ExchangePropertyPath = new[] {"FlakeSize", "DefaultValue"},
                    Look2ValuePath = new[] {"look", "Shader", "ShaderTextures", "flakeSampler", "flakeSize"},
                    DefaultValue = 50f
                });

            // The finished list is stored read-only, so callers cannot add, remove or reorder
            // entries after the static constructor has run. Until that point the field holds an
            // empty list.
            valueMappings = mappings.AsReadOnly();
        }

        /// <summary>
        /// Converts between stored degrees and mirrored radians. The mirroring is part of both
        /// directions.
        /// </summary>
        private class RotationConverter : Look2ValueConverter<float, float>
        {
            /// <summary>
            /// Look2 stores degrees and the exchange side mirrored radians. For 180 degrees,
            /// radians is π ≈ 3.1416 and the output is 2π − π = π, so the value stays the same
            /// apart from the change of unit.
            /// </summary>
            protected override void DoConvertToExchange(float input, ref float output)
            {
                // The product is formed in double through Math.PI and then cast to float. No
                // wrapping into a 0 to 2π range is applied: 36000 degrees gives about 628.32 rad
                // and an output near −622.04.
                var radians = (float)(input * Math.PI / 180d);
                // 6.2831855f is 2π as a float. The angle is mirrored as well as converted to
                // radians. Example: 90 degrees gives 1.5708 rad, and 6.2832 − 1.5708 = 4.7124 rad
                // on the exchange side. An input of 0 gives 2π, not 0.
                output = 6.2831855f - radians;
            }

            /// <summary>
            /// The multiplication input * 180f is done in float and the division by Math.PI in
            /// double. Example: π gives 180 degrees and 360 − 180 = 180. An exchange value of 2π,
            /// which 0 degrees produces, returns to about 0.
            /// </summary>
            protected override void DoConvertToLook2(float input, ref float output)
            {
                // This is the exact inverse of the exchange direction, so a round trip returns the
                // original angle. Example: 4.7124 rad is 270 degrees, and 360 − 270 = 90. Changing
                // one direction without the other breaks that round trip.
                output = 360f - (float)(input * 180f / Math.PI);
            }
        }

        /// <summary>
        /// Reads bump heights as non-negative magnitudes and writes them back unchanged. The table
        /// uses it only for BumpTextureData Amplification.
        /// </summary>
        private class FloatAbsoluteValueConverter : Look2ValueConverter<float, float>
        {
            protected override void DoConvertToExchange(float input, ref float output)
            {
                // The sign of the stored bump height is dropped. Example: −2 and 2 both become 2.
                output = Math.Abs(input);
            }

            protected override void DoConvertToLook2(float input, ref float output)
            {
                // Values are written back unchanged, so a negative height read in earlier is not
                // restored on the way back.
                output = input;
            }
        }

        /// <summary>
        /// Reads and writes only the X component of a two-component value. The table uses it for
        /// the TileS and ShiftS entries.
        /// </summary>
        private class Float2XConverter : Look2ValueConverter<Float2, float>
        {
            /// <summary>
            /// Y is ignored here; the paired entry using Float2YConverter reads it. Example: a
            /// Scale of (2, 3) gives TileS = 2.
            /// </summary>
            protected override void DoConvertToExchange(Float2 input, ref float output)
            {
                output = input.X;
            }

            protected override void DoConvertToLook2(float input, ref Float2 output)
            {
                // Only X is assigned. Y keeps whatever the passed-in output held. This lets the
                // TileS and TileT entries, and the ShiftS and ShiftT entries, share one Scale or
                // Translation value without overwriting each other.
                output.X = input;
            }
        }

        /// <summary>
        /// Applies a gamma curve to every channel, using reciprocal exponents in the two
        /// directions.
        /// </summary>
        private class ColorGammaConverter : Look2ValueConverter<Float4, Float4>
        {
            /// <summary>
            /// Math.Pow works in double, so each channel is widened, raised and narrowed back to
            /// float. A negative channel gives NaN, since Math.Pow returns NaN for a negative base
            /// with a non-integer exponent. Channels above 1 are not clamped: 2 becomes about 1.37.
            /// </summary>
            protected override void DoConvertToExchange(Float4 input, ref Float4 output)
            {
                // The exponent is about 1/2.2, so stored colours are brightened on the way to the
                // exchange side. Example: 0.5 becomes about 0.7297. All four channels, including
                // W, go through the same curve. Values of exactly 0 and 1 stay unchanged.
                output = new Float4((float)Math.Pow(input.X, 0.4545400142669678),
                                    (float)Math.Pow(input.Y, 0.4545400142669678),
                                    (float)Math.Pow(input.Z, 0.4545400142669678),
                                    (float)Math.Pow(input.W, 0.4545400142669678));
            }

            /// <summary>
            /// Another example: 0.2 becomes about 0.029. Values above 1 grow rather than clamp, so
            /// 2 becomes about 4.59, and a negative channel again gives NaN.
            /// </summary>
            protected override void DoConvertToLook2(Float4 input, ref Float4 output)
            {
                // The exponent 2.2 inverts the exchange direction. Example: 0.7297 returns to
                // about 0.5. The two exponents must stay reciprocal, or colours drift each time a
                // material is converted back and forth.
                output = new Float4((float)Math.Pow(input.X, 2.200000047683716),
                                    (float)Math.Pow(input.Y, 2.200000047683716),
                                    (float)Math.Pow(input.Z, 2.200000047683716),
                                    (float)Math.Pow(input.W, 2.200000047683716));
            }
        }

        /// <summary>
        /// Reads and writes only the Y component of a two-component value. The table uses it for
        /// the TileT and ShiftT entries.
        /// </summary>
        private class Float2YConverter : Look2ValueConverter<Float2, float>
        {
            /// <summary>
            /// Example: a Scale of (2, 3) gives TileT = 3, while the X entry on the same path gives
            /// TileS = 2.
            /// </summary>
            protected override void DoConvertToExchange(Float2 input, ref float output)
            {
                output = input.Y;
            }

            protected override void DoConvertToLook2(float input, ref Float2 output)
            {
                // Only Y is assigned. X keeps its incoming value, so the paired X entry on the
                // same Look2 path stays intact.
                output.Y = input;
            }
        }

        /// <summary>
        /// Maps an integer mode to a flag, where only 1 means true.
        /// </summary>
        private class EnvModeToEnableModulateConverter : Look2ValueConverter<int, bool>
        {
            /// <summary>
            /// The table uses this converter for IsActive, Type and EnvMode paths alike, so each of
            /// those integers is read as a yes or no value.
            /// </summary>
            protected override void DoConvertToExchange(int input, ref bool output)
            {
                // Only 1 counts as true. Every other integer, including 2 or negative values,
                // becomes false.
                output = input == 1;
            }

            protected override void DoConvertToLook2(bool input, ref int output)
            {
                // Only 0 or 1 is ever written back, so any other value read from the Look2 side is
                // not preserved on a round trip.
                output = input ? 1 : 0;
            }
        }

        /// <summary>
        /// Maps Look2 integer wrap modes to the exchange texture addressing enum. The table uses it
        /// for every WrapModeU and WrapModeV entry.
        /// </summary>
        private class TexAddressConverter : Look2ValueConverter<int, TextureData.AddressType>
        {
            protected override void DoConvertToExchange(int input, ref TextureData.AddressType output)
            {
                // Integers are matched as 1 = clamp, 2 = border and 3 = mirror. Zero and any
                // unlisted value fall to WRAP, so unknown modes are never rejected.
                switch (input)
                {
                    // Each case here has a matching case in DoConvertToLook2 below. A new mode
                    // must be added on both sides, or it falls to Wrap or to 0 on one of them.
                    case 1:
                        output = TextureData.AddressType.Clamp;
                        break;
                    case 2:
                        output = TextureData.AddressType.Border;
                        break;
                    case 3:
                        output = TextureData.AddressType.Mirror;
                        break;
                    // Negative integers land here too, so a stored −1 reads as Wrap.
                    default:
                        output = TextureData.AddressType.Wrap;
                        break;
                }
            }

            protected override void DoConvertToLook2(TextureData.AddressType input, ref int output)
            {
                // This mirrors the mapping above. WRAP and any other enum member become 0, which
                // reads back as WRAP, so the round trip holds for the four listed modes.
                switch (input)
                {
                    // Clamp is written as 1, which DoConvertToExchange reads back as Clamp.
                    case TextureData.AddressType.Clamp:
                        output = 1;
                        break;
                    case TextureData.AddressType.Border:
                        output = 2;
                        break;
                    case TextureData.AddressType.Mirror:
                        output = 3;
                        break;
                    default:
                        output = 0;
                        break;
                }
            }
        }

        /// <summary>
        /// Converts between stored file-path strings and URIs. Only absolute URIs are written back.
        /// </summary>
        private class FilePathToUriConverter : Look2ValueConverter<string, Uri>
        {
            /// <summary>
            /// Only UriFormatException is caught. Any other exception from the Uri constructor
            /// reaches the caller, such as ArgumentNullException when the input string is null,
            /// because Path.IsPathRooted returns false for null and the constructor is then called
            /// with it.
            /// </summary>
            protected override void DoConvertToExchange(string input, ref Uri output)
            {
                try
                {
                    // Rooted paths become absolute URIs and everything else becomes relative.
                    // Example: a drive-rooted path such as C:\tex\a.png gives an absolute file
                    // URI, while tex/a.png gives a relative one.
                    output = new Uri(input, Path.IsPathRooted(input) ? UriKind.Absolute : UriKind.Relative);
                }
                catch (UriFormatException)
                {
                    // A string the Uri constructor rejects is turned into a null Uri instead of
                    // ending the whole conversion with an exception.
                    output = null;
                }
            }

            protected override void DoConvertToLook2(Uri input, ref string output)
            {
                // Only absolute URIs are written back. A null or relative Uri leaves the output
                // string as it was passed in, so a relative source is not written to the Look2
                // side.
                if (input != null && input.IsAbsoluteUri)
                {
                    // LocalPath turns a file URI back into a plain operating-system path, so the
                    // absolute case round-trips with the exchange direction.
                    output = input.LocalPath;
                }
            }
        }

        /// <summary>
        /// Selects one component of a Float4 by Index, set in the table entry.
        /// </summary>
        private class Float4SelectorConverter : Look2ValueConverter<Float4, float>
        {
            /// <summary>
            /// Set through the object initialiser in each table entry. An entry that left it out
            /// would get the int default of 0 and select X.
            /// </summary>
            public int Index { get; set; }

            protected override void DoConvertToExchange(Float4 input, ref float output)
            {
                // The Index is chosen per entry in the table: 0 for amplification, 1 for
                // saturation, 2 for output black and 3 for output white. An Index outside 0–3
                // matches no case and leaves the output untouched.
                switch (Index)
                {
                    // Example: for a Parameters value of (1.5, 0.8, 0, 1), Index 0 gives 1.5,
                    // Index 1 gives 0.8, Index 2 gives 0 and Index 3 gives 1.
                    case 0:
                        output = input.X;
                        break;
                    case 1:
                        output = input.Y;
                        break;
                    case 2:
                        output = input.Z;
                        break;
                    case 3:
                        output = input.W;
                        break;
                }
            }

            protected override void DoConvertToLook2(float input, ref Float4 output)
            {
                // Writes a single component, so the four table entries that share one Parameters
                // value each fill their own slot. An Index outside 0–3 changes nothing.
                switch (Index)
                {
                    // Writing X leaves Y, Z and W as they came in. Example: writing 2 at Index 0
                    // into (1, 1, 1, 1) gives (2, 1, 1, 1).
                    case 0:
                        output.X = input;
                        break;
                    case 1:
                        output.Y = input;
                        break;
                    case 2:
                        output.Z = input;
                        break;
                    case 3:
                        output.W = input;
                        break;
                }
            }
        }

        /// <summary>
        /// Inverts a flag in both directions. The table uses it only for the
        /// ReflectionDistortedByBump entry.
        /// </summary>
        private class NegateBooleanConverter : Look2ValueConverter<bool, bool>
        {
            protected override void DoConvertToExchange(bool input, ref bool output)
            {
                // The exchange flag is the opposite of the stored one. Example: a stored true
                // becomes false.
                output = !input;
            }

            protected override void DoConvertToLook2(bool input, ref bool output)
            {
                // Negating twice restores the input, so a round trip keeps the original flag.
                output = !input;
            }
        }

        /// <summary>
        /// Selects one component of a Float3 by Index, set in the table entry.
        /// </summary>
        private class Float3SelectorConverter : Look2ValueConverter<Float3, float>
        {
            /// <summary>
            /// Set per table entry through the object initialiser. If left out it is 0 and selects
            /// X.
            /// </summary>
            public int Index { get; set; }

            protected override void DoConvertToExchange(Float3 input, ref float output)
            {
                // Index 0, 1 and 2 are input black, input gamma and input white in the table. Any
                // other Index leaves the output unchanged.
                switch (Index)
                {
                    // Example: for an InputParameters value of (0, 1.2, 1), Index 0 gives 0, Index
                    // 1 gives 1.2 and Index 2 gives 1.
                    case 0:
                        output = input.X;
                        break;
                    case 1:
                        output = input.Y;
                        break;
                    case 2:
                        output = input.Z;
                        break;
                }
            }

            protected override void DoConvertToLook2(float input, ref Float3 output)
            {
                // Only the selected component is assigned. The three entries sharing one
                // InputParameters value therefore combine into a single Float3.
                switch (Index)
                {
                    // Example: writing 0.5 at Index 1 into (0, 1, 1) gives (0, 0.5, 1), and the
                    // other two components are kept.
                    case 0:
                        output.X = input;
                        break;
                    case 1:
                        output.Y = input;
                        break;
                    case 2:
                        output.Z = input;
                        break;
                }
            }
        }
    }
}
