/*
 * Turns appearance property sets into scene material objects for the exchange scene types. The
 * static constructor fills shared lookup tables once, from an embedded config resource (file name
 * to material type and converter, shader name to path in both directions, per-file hint strings)
 * and from an embedded XML resource (shader parameters per material). ConvertAppearance sends
 * plain colour appearances to a basic PBR material and all others through ConvertRvAppearance,
 * which picks a converter and hint string by file name. Each converter sets fixed defaults and
 * then lets hint substrings override them, in source order. GetCosmeticThreadMaterial separately
 * decorates an existing material with a bump texture.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Reflection;
using Daldarix.Common.Base.General;
using Daldarix.Common.Base.Maths;
using Daldarix.Exchange.Scene.Types;
using Daldarix.Exchange.Scene.Types.Materials;
using Daldarix.Exchange.Common.Types.Animatable;
using Daldarix.Exchange.Common.Types;
using Daldarix.LocalizationResources.CommonResources;
using Daldarix.Common.Base.PathSettings;
using System.Xml;
using System.Text;
using System.Globalization;
namespace Daldarix.Exchange.SolidWorksUtils
{
	public static class AppearanceUtils
	{
		/// <summary>
		/// Shared signature of every converter, so one table can map a type name to a converter.
		/// The hints string is passed through unparsed, and each converter tests it with ordinal,
		/// case-sensitive substring checks.
		/// </summary>
		private delegate MaterialData ConvertDelegate(string materialName, string shaderName, string hints, AppearanceProps appearanceProps);
		/// <summary>
		/// Maps a file name, matched case-insensitively, to its hint string. ConvertRvAppearance
		/// looks it up with the full rvFileName. The table is filled from the "materialHints"
		/// config section.
		/// </summary>
		public static Dictionary<string, string> SwMaterialHints { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		/// <summary>
		/// Maps a material name from the XML, matched case-insensitively, to its property
		/// name/value pairs. The inner dictionaries use the default comparer, so property names
		/// such as "diffMapName" must match case exactly.
		/// </summary>
		public static Dictionary<string, Dictionary<string, string>> SwRvShaderParams { get; } = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
		/// <summary>
		/// Filled from "shaderToPathMapping", keyed by the config key. Because each pair is also
		/// added reversed into the next table, config values must be unique as well as keys.
		/// </summary>
		public static Dictionary<string, string> SwMaterialPathMapping { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		/// <summary>
		/// Reverse of SwMaterialPathMapping: the config value maps back to its key.
		/// </summary>
		public static Dictionary<string, string> SwMaterialPathToRvShaderNameMapping { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		/// <summary>
		/// File name to the material type and converter named by the config value. Entries whose
		/// value is not a known converter name never appear here, so those files fall back to the
		/// PBR converter.
		/// </summary>
		private static Dictionary<string, Tuple<Type, ConvertDelegate>> SwMaterialTypeMapping { get; } = new Dictionary<string, Tuple<Type, ConvertDelegate>>(StringComparer.OrdinalIgnoreCase);
		/// <summary>
		/// Runs once, before first use of any member. If either loader throws (missing section,
		/// duplicate key, bad XML), the runtime wraps the exception in a
		/// TypeInitializationException, and every later access to the class fails.
		/// </summary>
		static AppearanceUtils()
		{
			LoadMaterialMappingConfig();
			LoadRvShaderXml();
		}
		private static void LoadMaterialMappingConfig()
		{
			// Converter names that config values may refer to. Lookup uses the default ordinal
			// comparer, so a config value must match one of these names exactly, including case.
			Dictionary<string, Tuple<Type, ConvertDelegate>> convertersByTypeName = new Dictionary<string, Tuple<Type, ConvertDelegate>>
			{
				{
					"GenericMaterialData",
					new Tuple<Type, ConvertDelegate>(typeof(GenericMaterialData), ConvertGenericMaterial)
				},
				{
					"PlasticMaterialData",
					new Tuple<Type, ConvertDelegate>(typeof(PlasticMaterialData), ConvertPlasticMaterial)
				},
				{
					"MetalMaterialData",
					new Tuple<Type, ConvertDelegate>(typeof(MetalMaterialData), ConvertMetalMaterial)
				},
				{
					"MetallicPaintMaterialData",
					new Tuple<Type, ConvertDelegate>(typeof(MetallicPaintMaterialData), ConvertMetallicPaintMaterial)
				},
				{
					"GlassMaterialData",
					new Tuple<Type, ConvertDelegate>(typeof(GlassMaterialData), ConvertGlassMaterial)
				},
				{
					"EmissiveMaterialData",
					new Tuple<Type, ConvertDelegate>(typeof(EmissiveMaterialData), ConvertEmissiveMaterial)
				},
				{
					"AnisotropicMaterialData",
					new Tuple<Type, ConvertDelegate>(typeof(AnisotropicMaterialData), ConvertAnisotropicMaterial)
				},
				{
					"MatteMaterialData",
					new Tuple<Type, ConvertDelegate>(typeof(MatteMaterialData), ConvertMatteMaterial)
				},
				{
					"SubsurfaceMaterialData",
					new Tuple<Type, ConvertDelegate>(typeof(SubsurfaceMaterialData), ConvertSubsurfaceMaterial)
				},
				{
					"PaintMaterialData",
					new Tuple<Type, ConvertDelegate>(typeof(PaintMaterialData), ConvertPaintMaterial)
				},
				{
					"DsPBRMaterialData",
					new Tuple<Type, ConvertDelegate>(typeof(DsPBRMaterialData), ConvertDsPBRMaterial)
				}
			};
			// ConfigurationManager reads only from files, so the embedded config is first copied
			// to a temp file. The file is removed at the end of this method.
			string configFilePath = StreamOperations.WriteStreamToTempFile(Assembly.GetExecutingAssembly().GetManifestResourceStream("Daldarix.Exchange.SolidWorksUtils.Resources.materialMapping.config"));
			System.Configuration.Configuration configuration = ConfigurationManager.OpenMappedMachineConfiguration(new ConfigurationFileMap(configFilePath));
			// Each of the three sections must exist and be an AppSettingsSection. Otherwise the
			// as-cast yields null and reading Settings throws. Add throws on a repeated key.
			foreach (KeyValueConfigurationElement setting in (configuration.GetSection("pathToTypeMapping") as AppSettingsSection).Settings)
			{
				// Empty keys and values naming no known converter are skipped without error.
				if (!string.IsNullOrEmpty(setting.Key) && convertersByTypeName.TryGetValue(setting.Value, out var typeAndConverter))
				{
					SwMaterialTypeMapping.Add(setting.Key, typeAndConverter);
				}
			}
			foreach (KeyValueConfigurationElement setting in (configuration.GetSection("shaderToPathMapping") as AppSettingsSection).Settings)
			{
				if (!string.IsNullOrEmpty(setting.Key))
				{
					SwMaterialPathMapping.Add(setting.Key, setting.Value);
					// A second key with the same value makes this Add throw, even though the
					// forward Add succeeded.
					SwMaterialPathToRvShaderNameMapping.Add(setting.Value, setting.Key);
				}
			}
			foreach (KeyValueConfigurationElement setting in (configuration.GetSection("materialHints") as AppSettingsSection).Settings)
			{
				if (!string.IsNullOrEmpty(setting.Key))
				{
					SwMaterialHints.Add(setting.Key, setting.Value);
				}
			}
			File.Delete(configFilePath);
		}
		private static void LoadRvShaderXml()
		{
			// A missing XML resource is not an error. SwRvShaderParams then stays empty, and the
			// brushed-metal check in ConvertDsPBRMaterial never matches.
			Stream manifestResourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Daldarix.Exchange.SolidWorksUtils.Resources.appearancedefinitions.xml");
			if (manifestResourceStream == null)
			{
				return;
			}
			XmlDocument xmlDocument = new XmlDocument();
			xmlDocument.Load(manifestResourceStream);
			// GetElementsByTagName finds "material" elements at any depth, not only under the
			// root.
			foreach (XmlNode materialNode in xmlDocument.GetElementsByTagName("material"))
			{
				string materialName = materialNode.Attributes?["name"]?.Value;
				if (string.IsNullOrEmpty(materialName))
				{
					continue;
				}
				// Assigning by indexer means a repeated material name replaces the earlier entry's
				// parameters instead of throwing.
				SwRvShaderParams[materialName] = new Dictionary<string, string>();
				foreach (XmlNode childNode in materialNode.ChildNodes)
				{
					// Only direct children named "property" are read; other child nodes are
					// ignored.
					if (!(childNode.Name != "property"))
					{
						string propertyName = childNode.Attributes?["name"]?.Value;
						string propertyValue = childNode.Attributes?["value"]?.Value;
						if (!string.IsNullOrEmpty(propertyName) && !string.IsNullOrEmpty(propertyValue))
						{
							// Add throws on a property name repeated within one material. Entries
							// with an empty name or value are dropped.
							SwRvShaderParams[materialName].Add(propertyName, propertyValue);
						}
					}
				}
			}
		}
		/// <summary>
		/// Example: rvFileName "C:\lib\color.p2m" with MaterialId 0 gives a basic PBR material from
		/// the visual colour. Any other file name, or a non-zero MaterialId, goes through the
		/// converter table.
		/// </summary>
		public static MaterialData ConvertAppearance(string materialName, string shaderName, string rvFileName, AppearanceProps appearanceProps)
		{
			if (IsLegacyOrColorAppearance(rvFileName, appearanceProps))
			{
				return ConvertLegacyOrColorAppearance(materialName, appearanceProps);
			}
			return ConvertRvAppearance(materialName, shaderName, rvFileName, appearanceProps);
		}
		/// <summary>
		/// Works on a clone without animations, so the underlying material is left as it is.
		/// Procedural mapping is cleared before the triplanar normal-map texture is attached. The
		/// PNG is written to the temp folder only when absent, so later calls reuse the same file.
		/// The name gets the localized cosmetic-thread suffix.
		/// </summary>
		public static MaterialData GetCosmeticThreadMaterial(MaterialData underlyingMaterial, float angle, Float2 scale, Float2 trans)
		{
			MaterialData materialData = underlyingMaterial.CloneWithoutAnimations();
			TextureUtils.ClearProceduralMappingData(materialData);
			materialData.Name = materialData.Name + " (" + CommonResource.C_Cosmetic_Thread + ")";
			string threadNormalPath = Path.Combine(FolderPaths.TempViz, "thread-normal.png");
			if (!File.Exists(threadNormalPath))
			{
				StreamOperations.WriteStreamToFile(Assembly.GetExecutingAssembly().GetManifestResourceStream("Daldarix.Exchange.SolidWorksUtils.Resources.thread-normal.png"), threadNormalPath);
			}
			TextureData textureData = new TextureData
			{
				Source = new Uri(threadNormalPath)
			};
			if (textureData.Source != null)
			{
				textureData.UvTransform = TextureData.UvTransformType.Triplanar;
				// Tiling is the caller's scale times a fixed factor. Example: scale.X 2 gives
				// TileS of about 14.771.
				textureData.TileS = scale.X * 7.3855247f;
				textureData.TileT = scale.Y * 7.3855247f;
				textureData.ShiftS = trans.X;
				textureData.ShiftT = trans.Y;
				// The angle arrives in degrees, and the texture rotation is stored in radians.
				textureData.Rotation = MathHelpers.DegreesToRadians(angle);
				textureData.DoNormalMapConversion = false;
				textureData.Amplification = 1f;
			}
			materialData.BumpTextureData = textureData;
			return materialData;
		}
		/// <summary>
		/// Used for plain colour appearances. It takes VisualPropsColor, not MaterialColor, makes
		/// it opaque and sets a fixed roughness of 0.15.
		/// </summary>
		private static MaterialData ConvertLegacyOrColorAppearance(string materialName, AppearanceProps appearanceProps)
		{
			DsPBRMaterialData dsPBRMaterialData = new DsPBRMaterialData();
			dsPBRMaterialData.Name = materialName;
			dsPBRMaterialData.MaterialSubType = "basic";
			dsPBRMaterialData.PbrRoughness = new AnimatableFloat
			{
				DefaultValue = 0.15f
			};
			dsPBRMaterialData.BaseColor = new AnimatableFloat4
			{
				DefaultValue = new Float4(appearanceProps.VisualPropsColor, 1f)
			};
			return dsPBRMaterialData;
		}
		/// <summary>
		/// Returns the text after the first line that starts with the quoted key "sw_shader" plus
		/// one space, exactly as written. Example: the line "sw_shader" Foo gives Foo. A null or
		/// empty name, a missing file or no matching line gives an empty string. UTF-8 is assumed
		/// unless a byte order mark says otherwise.
		/// </summary>
		public static string ReadShaderNameFromP2mFile(string filename)
		{
			if (!string.IsNullOrEmpty(filename) && File.Exists(filename))
			{
				using FileStream stream = File.OpenRead(filename);
				using StreamReader streamReader = new StreamReader(stream, Encoding.UTF8, detectEncodingFromByteOrderMarks: true);
				string line;
				while ((line = streamReader.ReadLine()) != null)
				{
					if (line.StartsWith("\"sw_shader\" "))
					{
						return line.Substring("\"sw_shader\" ".Length);
					}
				}
			}
			return string.Empty;
		}
		/// <summary>
		/// DspbrAppearanceProps always use the PBR converter with empty hints, whatever the file
		/// name. Other props look up the converter and hints by rvFileName. That path needs a
		/// non-null rvFileName, because Dictionary.TryGetValue throws on a null key.
		/// </summary>
		private static MaterialData ConvertRvAppearance(string materialName, string shaderName, string rvFileName, AppearanceProps appearanceProps)
		{
			Tuple<Type, ConvertDelegate> tuple = new Tuple<Type, ConvertDelegate>(typeof(DsPBRMaterialData), ConvertDsPBRMaterial);
			string hints = string.Empty;
			if (!(appearanceProps is DspbrAppearanceProps))
			{
				// A failed TryGetValue writes null into the out variable, discarding the default
				// from above, so the fallback has to be built again.
				if (!SwMaterialTypeMapping.TryGetValue(rvFileName, out tuple))
				{
					tuple = new Tuple<Type, ConvertDelegate>(typeof(DsPBRMaterialData), ConvertDsPBRMaterial);
				}
				// A failed lookup likewise leaves hints null. Every converter calls
				// hints.Contains, so it has to be reset to empty.
				if (!SwMaterialHints.TryGetValue(rvFileName, out hints))
				{
					hints = string.Empty;
				}
			}
			return tuple.Item2(materialName, shaderName, hints, appearanceProps);
		}
		/// <summary>
		/// Index of refraction comes from reflectivity, capped at 2. Example: Reflectivity 0.06
		/// gives 0.06 * 10 / 1.5 = 0.4, so 1.4; any reflectivity of 0.15 or more gives 2. With
		/// blurry reflection the roughness is half the input, floored at 0.001: input 0.4 gives
		/// 0.2. The transparency colour reuses the material colour.
		/// </summary>
		private static GenericMaterialData ConvertGenericMaterial(string materialName, string shaderName, string hints, AppearanceProps props)
		{
			GenericMaterialData genericMaterialData = new GenericMaterialData();
			genericMaterialData.Name = materialName;
			genericMaterialData.DiffuseColor = new AnimatableFloat4
			{
				DefaultValue = new Float4(props.MaterialColor, 1f)
			};
			genericMaterialData.SpecularColor = new AnimatableFloat4
			{
				DefaultValue = new Float4(props.SpecularColor, 1f)
			};
			genericMaterialData.TransparencyColor = new AnimatableFloat4
			{
				DefaultValue = new Float4(props.MaterialColor, 1f)
			};
			genericMaterialData.Roughness = new AnimatableFloat
			{
				DefaultValue = 0.01f
			};
			genericMaterialData.IndexOfRefraction = new AnimatableFloat
			{
				DefaultValue = 1f + MathHelpers.Minimum(props.Reflectivity * 10f / 1.5f, 1f)
			};
			if (props.BlurryReflection)
			{
				genericMaterialData.Roughness.DefaultValue = MathHelpers.Maximum(props.Roughness * 0.5f, 0.001f);
			}
			// A gem hint is read as "gem;abbe;ior". It needs at least three parts, otherwise the
			// defaults of 50 and 1.5 apply. Convert.ToSingle parses with the invariant culture.
			if (hints.Contains("gem"))
			{
				// The gem branch overrides diffuse to white, makes the material fully transparent
				// and two-sided, and replaces the reflectivity-derived IOR computed above.
				genericMaterialData.DiffuseColor.DefaultValue = new Float4(1f, 1f, 1f, 1f);
				genericMaterialData.Transparency.DefaultValue = 1f;
				genericMaterialData.TwoSidedRendering = true;
				genericMaterialData.ColorDensity.DefaultValue = 0.01f;
				string[] hintParts = hints.Split(';');
				float abbeNumber = 50f;
				float indexOfRefraction = 1.5f;
				if (hintParts.Length > 2)
				{
					// Convert.ToSingle throws FormatException when the second or third part is not
					// a number.
					abbeNumber = Convert.ToSingle(hintParts[1], CultureInfo.InvariantCulture);
					indexOfRefraction = Convert.ToSingle(hintParts[2], CultureInfo.InvariantCulture);
				}
				genericMaterialData.AbbeNumber.DefaultValue = abbeNumber;
				genericMaterialData.IndexOfRefraction.DefaultValue = indexOfRefraction;
			}
			return genericMaterialData;
		}
		/// <summary>
		/// Each hint value is computed from the roughness before any hint, not chained. When
		/// several hints match, the last block wins: addRough3 over addRough2, addRough1, halfRough
		/// and nonspecular. Example: base 0.2 with "halfRough;addRough1" gives 0.15. Substring
		/// matching means any hint text that contains a token triggers it.
		/// </summary>
		private static PlasticMaterialData ConvertPlasticMaterial(string materialName, string shaderName, string hints, AppearanceProps props)
		{
			PlasticMaterialData plasticMaterialData = new PlasticMaterialData();
			plasticMaterialData.Name = materialName;
			plasticMaterialData.DiffuseColor = new AnimatableFloat4
			{
				DefaultValue = new Float4(props.MaterialColor, 1f)
			};
			plasticMaterialData.SpecularColor = new AnimatableFloat4
			{
				DefaultValue = new Float4(props.SpecularColor, 1f)
			};
			plasticMaterialData.Roughness = new AnimatableFloat
			{
				DefaultValue = 0.001f
			};
			if (props.BlurryReflection)
			{
				plasticMaterialData.Roughness.DefaultValue = MathHelpers.Maximum(props.Roughness * 0.5f, 0.001f);
			}
			float baseRoughness = plasticMaterialData.Roughness.DefaultValue;
			float? hintRoughness = null;
			if (hints.Contains("nonspecular"))
			{
				hintRoughness = MathHelpers.Minimum(baseRoughness * 1.5f, 1f);
			}
			if (hints.Contains("halfRough"))
			{
				hintRoughness = baseRoughness * 0.5f;
			}
			if (hints.Contains("addRough1"))
			{
				hintRoughness = 0.15f;
			}
			if (hints.Contains("addRough2"))
			{
				hintRoughness = baseRoughness * 1.5f;
			}
			if (hints.Contains("addRough3"))
			{
				hintRoughness = 0.45f;
			}
			if (hintRoughness.HasValue)
			{
				plasticMaterialData.Roughness.DefaultValue = hintRoughness.Value;
			}
			return plasticMaterialData;
		}
		/// <summary>
		/// Metal colour goes into the specular colour. Roughness follows the same rule as plastic,
		/// with addRough1 (fixed 0.15) taking precedence over nonspecular (1.5 times the base, at
		/// most 1). The mirrorglass hint then forces white specular regardless of roughness.
		/// </summary>
		private static MetalMaterialData ConvertMetalMaterial(string materialName, string shaderName, string hints, AppearanceProps props)
		{
			MetalMaterialData metalMaterialData = new MetalMaterialData();
			metalMaterialData.Name = materialName;
			metalMaterialData.SpecularColor = new AnimatableFloat4
			{
				DefaultValue = new Float4(props.MaterialColor, 1f)
			};
			metalMaterialData.Roughness = new AnimatableFloat
			{
				DefaultValue = 0.001f
			};
			if (props.BlurryReflection)
			{
				metalMaterialData.Roughness.DefaultValue = MathHelpers.Maximum(props.Roughness * 0.5f, 0.001f);
			}
			float baseRoughness = metalMaterialData.Roughness.DefaultValue;
			float? hintRoughness = null;
			if (hints.Contains("nonspecular"))
			{
				hintRoughness = MathHelpers.Minimum(baseRoughness * 1.5f, 1f);
			}
			if (hints.Contains("addRough1"))
			{
				hintRoughness = 0.15f;
			}
			if (hintRoughness.HasValue)
			{
				metalMaterialData.Roughness.DefaultValue = hintRoughness.Value;
			}
			if (hints.Contains("mirrorglass"))
			{
				metalMaterialData.SpecularColor.DefaultValue = new Float4(1f, 1f, 1f, 1f);
			}
			return metalMaterialData;
		}
		/// <summary>
		/// Apart from the two colours from props, all values are fixed constants. The base colour
		/// is black, the edge colour comes from MaterialColor and the metal colour from
		/// VisualPropsColor. Flakes are switched on only by "hasFlakes"; without it EnableFlakes
		/// keeps whatever value the type starts with.
		/// </summary>
		private static MetallicPaintMaterialData ConvertMetallicPaintMaterial(string materialName, string shaderName, string hints, AppearanceProps props)
		{
			MetallicPaintMaterialData metallicPaintMaterialData = new MetallicPaintMaterialData();
			metallicPaintMaterialData.Name = materialName;
			metallicPaintMaterialData.BaseColor = new AnimatableFloat4
			{
				DefaultValue = new Float4(0f, 0f, 0f, 1f)
			};
			metallicPaintMaterialData.BaseEdgeColor = new AnimatableFloat4
			{
				DefaultValue = new Float4(props.MaterialColor, 1f)
			};
			metallicPaintMaterialData.MetalColor = new AnimatableFloat4
			{
				DefaultValue = new Float4(props.VisualPropsColor, 1f)
			};
			metallicPaintMaterialData.ClearCoatColor = new AnimatableFloat4
			{
				DefaultValue = new Float4(1f, 1f, 1f, 1f)
			};
			metallicPaintMaterialData.MetalRoughness = new AnimatableFloat
			{
				DefaultValue = 0.1008f
			};
			metallicPaintMaterialData.MetalCoverage = new AnimatableFloat
			{
				DefaultValue = 0.9f
			};
			metallicPaintMaterialData.ClearCoat = new AnimatableFloat
			{
				DefaultValue = 0.4f
			};
			metallicPaintMaterialData.BaseEdgeBias = new AnimatableFloat
			{
				DefaultValue = 2f
			};
			metallicPaintMaterialData.ClearCoatRoughness = new AnimatableFloat
			{
				DefaultValue = 0.006f
			};
			metallicPaintMaterialData.MetalDistribution = new AnimatableFloat
			{
				DefaultValue = 0.1f
			};
			if (hints.Contains("hasFlakes"))
			{
				metallicPaintMaterialData.EnableFlakes = true;
			}
			return metallicPaintMaterialData;
		}
		private static GlassMaterialData ConvertGlassMaterial(string materialName, string shaderName, string hints, AppearanceProps props)
		{
			GlassMaterialData glassMaterialData = new GlassMaterialData();
			glassMaterialData.Name = materialName;
			glassMaterialData.GlassColor = new AnimatableFloat4
			{
				DefaultValue = new Float4(props.MaterialColor, 1f)
			};
			glassMaterialData.Roughness = new AnimatableFloat
			{
				DefaultValue = 0f
			};
			// The index of refraction from props is raised to at least 1.
			glassMaterialData.IndexOfRefractionIn = new AnimatableFloat
			{
				DefaultValue = MathHelpers.Maximum(props.IndexOfRefraction, 1f)
			};
			glassMaterialData.ColorDensity = new AnimatableFloat
			{
				DefaultValue = 0.005f
			};
			if (props.BlurryReflection)
			{
				// Unlike the other converters, blurry roughness here has no 0.001 floor, so a
				// roughness input of 0 stays 0.
				glassMaterialData.Roughness.DefaultValue = props.Roughness * 0.5f;
			}
			if (hints.Contains("solidglass"))
			{
				glassMaterialData.TwoSidedRendering = true;
			}
			// Reflective glass uses the specular colour instead of the material colour and a fixed
			// IOR of 4.
			if (hints.Contains("reflectiveglass"))
			{
				glassMaterialData.GlassColor.DefaultValue = new Float4(props.SpecularColor, 1f);
				glassMaterialData.IndexOfRefractionIn.DefaultValue = 4f;
			}
			// The roughness hints run in order, so the last match wins: addRough1 (0.15) over
			// frostedrough (0.2) over internalrough1 (0.05). Any of them replaces the
			// blurry-reflection value.
			if (hints.Contains("internalrough1"))
			{
				glassMaterialData.Roughness.DefaultValue = 0.05f;
			}
			if (hints.Contains("frostedrough"))
			{
				glassMaterialData.Roughness.DefaultValue = 0.2f;
			}
			if (hints.Contains("addRough1"))
			{
				glassMaterialData.Roughness.DefaultValue = 0.15f;
			}
			return glassMaterialData;
		}
		private static EmissiveMaterialData ConvertEmissiveMaterial(string materialName, string shaderName, string hints, AppearanceProps props)
		{
			EmissiveMaterialData emissiveMaterialData = new EmissiveMaterialData();
			emissiveMaterialData.Name = materialName;
			emissiveMaterialData.Color = new AnimatableFloat4
			{
				DefaultValue = new Float4(props.MaterialColor, 1f)
			};
			emissiveMaterialData.Intensity = new AnimatableFloat
			{
				DefaultValue = props.LuminousIntensity * 2f
			};
			return emissiveMaterialData;
		}
		private static AnisotropicMaterialData ConvertAnisotropicMaterial(string materialName, string shaderName, string hints, AppearanceProps props)
		{
			AnisotropicMaterialData anisotropicMaterialData = new AnisotropicMaterialData();
			anisotropicMaterialData.Name = materialName;
			anisotropicMaterialData.DiffuseColor = new AnimatableFloat4
			{
				DefaultValue = new Float4(0f, 0f, 0f, 1f)
			};
			anisotropicMaterialData.SpecularColor = new AnimatableFloat4
			{
				DefaultValue = new Float4(props.MaterialColor, 1f)
			};
			anisotropicMaterialData.AnisotropyRotation = new AnimatableFloat
			{
				DefaultValue = 1.5708f
			};
			anisotropicMaterialData.IndexOfRefraction = new AnimatableFloat
			{
				DefaultValue = 17.9f
			};
			// Both roughness axes always get the same value, so this conversion yields no
			// difference between the axes. Blurry input 0.4 gives 0.2 on each; otherwise each is
			// 0.125.
			if (props.BlurryReflection)
			{
				float roughness = MathHelpers.Maximum(props.Roughness * 0.5f, 0.001f);
				anisotropicMaterialData.RoughnessX.DefaultValue = roughness;
				anisotropicMaterialData.RoughnessY.DefaultValue = roughness;
			}
			else
			{
				anisotropicMaterialData.RoughnessX.DefaultValue = 0.125f;
				anisotropicMaterialData.RoughnessY.DefaultValue = 0.125f;
			}
			return anisotropicMaterialData;
		}
		private static MatteMaterialData ConvertMatteMaterial(string materialName, string shaderName, string hints, AppearanceProps props)
		{
			MatteMaterialData matteMaterialData = new MatteMaterialData();
			matteMaterialData.Name = materialName;
			matteMaterialData.DiffuseColor = new AnimatableFloat4
			{
				DefaultValue = new Float4(props.MaterialColor, 1f)
			};
			// Only the diffuse colour is carried over; every other matte property keeps its type
			// default.
			return matteMaterialData;
		}
		private static SubsurfaceMaterialData ConvertSubsurfaceMaterial(string materialName, string shaderName, string hints, AppearanceProps props)
		{
			SubsurfaceMaterialData subsurfaceMaterialData = new SubsurfaceMaterialData();
			subsurfaceMaterialData.Name = materialName;
			subsurfaceMaterialData.DiffuseColor = new AnimatableFloat4
			{
				DefaultValue = new Float4(props.MaterialColor, 1f)
			};
			subsurfaceMaterialData.SpecularColor = new AnimatableFloat4
			{
				DefaultValue = new Float4(props.MaterialColor, 1f)
			};
			subsurfaceMaterialData.ColorDensity = new AnimatableFloat
			{
				DefaultValue = 0.1f
			};
			subsurfaceMaterialData.ScatteringCoefficient = new AnimatableFloat
			{
				DefaultValue = 0f
			};
			subsurfaceMaterialData.IndexOfRefraction = new AnimatableFloat
			{
				DefaultValue = 1f
			};
			subsurfaceMaterialData.Roughness = new AnimatableFloat
			{
				DefaultValue = 0.25f
			};
			// Hint blocks run in source order and each overwrites only the fields it names, so
			// later matches win field by field. Contains is case-sensitive: "translucent" does not
			// match "liquidTranslucent". But "polycarb" does match "polycarb2", so a polycarb2
			// hint runs both blocks and ends at scattering 0.9, IOR 0.5, roughness 0.1.
			if (hints.Contains("liquidTranslucent"))
			{
				subsurfaceMaterialData.ColorDensity.DefaultValue = 0.005f;
				subsurfaceMaterialData.Roughness.DefaultValue = 0f;
				subsurfaceMaterialData.SpecularColor.DefaultValue = new Float4(1f, 1f, 1f, 1f);
				// Liquid translucent uses VisualPropsColor for diffuse instead of MaterialColor.
				subsurfaceMaterialData.DiffuseColor.DefaultValue = new Float4(props.VisualPropsColor, 1f);
			}
			if (hints.Contains("liquidDark"))
			{
				subsurfaceMaterialData.ColorDensity.DefaultValue = 0.005f;
				subsurfaceMaterialData.Roughness.DefaultValue = 0f;
				subsurfaceMaterialData.SpecularColor.DefaultValue = new Float4(1f, 1f, 1f, 1f);
				subsurfaceMaterialData.ScatteringCoefficient.DefaultValue = 1f;
				subsurfaceMaterialData.IndexOfRefraction.DefaultValue = 0f;
			}
			if (hints.Contains("liquidLight"))
			{
				subsurfaceMaterialData.ColorDensity.DefaultValue = 1f;
				subsurfaceMaterialData.Roughness.DefaultValue = 0f;
				subsurfaceMaterialData.SpecularColor.DefaultValue = new Float4(1f, 1f, 1f, 1f);
				subsurfaceMaterialData.ScatteringCoefficient.DefaultValue = 1f;
				subsurfaceMaterialData.IndexOfRefraction.DefaultValue = 0f;
			}
			if (hints.Contains("translucent"))
			{
				subsurfaceMaterialData.ColorDensity.DefaultValue = 0.001f;
				subsurfaceMaterialData.Roughness.DefaultValue = 0.1f;
			}
			if (hints.Contains("SSSFrosted"))
			{
				subsurfaceMaterialData.ScatteringCoefficient.DefaultValue = 1f;
				subsurfaceMaterialData.IndexOfRefraction.DefaultValue = 0f;
			}
			if (hints.Contains("SSSHdpe"))
			{
				subsurfaceMaterialData.ScatteringCoefficient.DefaultValue = 0.35f;
				subsurfaceMaterialData.Roughness.DefaultValue = 0.5f;
				subsurfaceMaterialData.ColorDensity.DefaultValue = 0.01f;
			}
			if (hints.Contains("SSSLdpe"))
			{
				subsurfaceMaterialData.ScatteringCoefficient.DefaultValue = 0.7f;
				subsurfaceMaterialData.Roughness.DefaultValue = 0.5f;
				subsurfaceMaterialData.ColorDensity.DefaultValue = 0.01f;
			}
			if (hints.Contains("SSSPP2"))
			{
				subsurfaceMaterialData.ScatteringCoefficient.DefaultValue = 0.7f;
			}
			if (hints.Contains("polycarb"))
			{
				subsurfaceMaterialData.ScatteringCoefficient.DefaultValue = 1f;
				subsurfaceMaterialData.IndexOfRefraction.DefaultValue = 0f;
				subsurfaceMaterialData.Roughness.DefaultValue = 0.05f;
			}
			if (hints.Contains("polycarb2"))
			{
				subsurfaceMaterialData.ScatteringCoefficient.DefaultValue = 0.9f;
				subsurfaceMaterialData.IndexOfRefraction.DefaultValue = 0.5f;
				subsurfaceMaterialData.Roughness.DefaultValue = 0.1f;
			}
			if (hints.Contains("SSSAcrylic"))
			{
				subsurfaceMaterialData.ScatteringCoefficient.DefaultValue = 1f;
				subsurfaceMaterialData.IndexOfRefraction.DefaultValue = 0f;
				subsurfaceMaterialData.Roughness.DefaultValue = 0.01f;
			}
			if (hints.Contains("waxDull"))
			{
				subsurfaceMaterialData.SpecularColor.DefaultValue = new Float4(props.VisualPropsColor, 1f);
				subsurfaceMaterialData.Roughness.DefaultValue = 0.7f;
				subsurfaceMaterialData.ColorDensity.DefaultValue = 0.001f;
			}
			if (hints.Contains("waxShiny"))
			{
				subsurfaceMaterialData.SpecularColor.DefaultValue = new Float4(props.VisualPropsColor, 1f);
				subsurfaceMaterialData.Roughness.DefaultValue = 0.15f;
				subsurfaceMaterialData.ColorDensity.DefaultValue = 0.001f;
			}
			return subsurfaceMaterialData;
		}
		private static PaintMaterialData ConvertPaintMaterial(string materialName, string shaderName, string hints, AppearanceProps props)
		{
			PaintMaterialData paintMaterialData = new PaintMaterialData();
			paintMaterialData.Name = materialName;
			paintMaterialData.DiffuseColor = new AnimatableFloat4
			{
				DefaultValue = new Float4(props.MaterialColor, 1f)
			};
			paintMaterialData.ClearCoat = new AnimatableFloat
			{
				DefaultValue = 0.2f
			};
			paintMaterialData.ClearCoatRoughness = new AnimatableFloat
			{
				DefaultValue = 0.001f
			};
			// halfRough is honoured only together with blurry reflection. Example: Roughness 0.4
			// gives 0.2, and halfRough makes it 0.1. Without blurry reflection the clear coat
			// roughness stays 0.001.
			if (props.BlurryReflection)
			{
				paintMaterialData.ClearCoatRoughness.DefaultValue = MathHelpers.Maximum(props.Roughness * 0.5f, 0.001f);
				if (hints.Contains("halfRough"))
				{
					paintMaterialData.ClearCoatRoughness.DefaultValue *= 0.5f;
				}
			}
			return paintMaterialData;
		}
		private static DsPBRMaterialData ConvertDsPBRMaterial(string materialName, string shaderName, string hints, AppearanceProps props)
		{
			// Native PBR props are copied field by field; hints and shader name are not used on
			// this path. Colours become opaque Float4 values, and the integer flags become
			// booleans (non-zero means true).
			if (props is DspbrAppearanceProps dspbrAppearanceProps)
			{
				if (dspbrAppearanceProps.MaterialSubType == "pbrenterprise")
				{
					// Writes "generic" back into the caller's props object, so later readers of
					// those props see the rewritten subtype.
					dspbrAppearanceProps.MaterialSubType = "generic";
				}
				DsPBRMaterialData dsPBRMaterialData = new DsPBRMaterialData();
				dsPBRMaterialData.Name = materialName;
				dsPBRMaterialData.MaterialSubType = dspbrAppearanceProps.MaterialSubType;
				dsPBRMaterialData.BaseColor = new AnimatableFloat4
				{
					DefaultValue = new Float4(dspbrAppearanceProps.Albedo, 1f)
				};
				dsPBRMaterialData.PbrMetallic = new AnimatableFloat
				{
					DefaultValue = dspbrAppearanceProps.Metallic
				};
				dsPBRMaterialData.PbrRoughness = new AnimatableFloat
				{
					DefaultValue = dspbrAppearanceProps.DspbrRoughness
				};
				dsPBRMaterialData.Anisotropy = new AnimatableFloat
				{
					DefaultValue = dspbrAppearanceProps.Anisotropy
				};
				dsPBRMaterialData.AnisotropyRotation = new AnimatableFloat
				{
					DefaultValue = dspbrAppearanceProps.AnisotropyRotation
				};
				dsPBRMaterialData.PbrTransparency = new AnimatableFloat
				{
					DefaultValue = dspbrAppearanceProps.Transparency
				};
				dsPBRMaterialData.CutOutOpacity = new AnimatableFloat
				{
					DefaultValue = dspbrAppearanceProps.CutoutOpacity
				};
				dsPBRMaterialData.FlipFlopAmount = new AnimatableFloat
				{
					DefaultValue = dspbrAppearanceProps.FlipFlop
				};
				dsPBRMaterialData.PbrIor = new AnimatableFloat
				{
					DefaultValue = dspbrAppearanceProps.Ior
				};
				dsPBRMaterialData.PbrSpecular = new AnimatableFloat
				{
					DefaultValue = dspbrAppearanceProps.Specular
				};
				dsPBRMaterialData.PbrSpecularColor = new AnimatableFloat4
				{
					DefaultValue = new Float4(dspbrAppearanceProps.SpecularTint, 1f)
				};
				dsPBRMaterialData.SheenRoughness = new AnimatableFloat
				{
					DefaultValue = dspbrAppearanceProps.SheenRoughness
				};
				dsPBRMaterialData.SheenColor = new AnimatableFloat4
				{
					DefaultValue = new Float4(dspbrAppearanceProps.SheenColor, 1f)
				};
				dsPBRMaterialData.SubSurfaceAnisotropy = new AnimatableFloat
				{
					DefaultValue = dspbrAppearanceProps.SubsurfaceAnisotropy
				};
				dsPBRMaterialData.EmissionValue = new AnimatableFloat
				{
					DefaultValue = dspbrAppearanceProps.EmissionValue
				};
				dsPBRMaterialData.EmissiveColor = new AnimatableFloat4
				{
					DefaultValue = new Float4(dspbrAppearanceProps.EmissionColor, 1f)
				};
				dsPBRMaterialData.EmissionMode = new AnimatableInteger
				{
					DefaultValue = dspbrAppearanceProps.EmissionMode
				};
				dsPBRMaterialData.IsEmissionNormalized = new AnimatableBool
				{
					DefaultValue = dspbrAppearanceProps.EmissionEnergyNormalization != 0
				};
				dsPBRMaterialData.IsThinWalled = new AnimatableBool
				{
					DefaultValue = dspbrAppearanceProps.ThinWalled != 0
				};
				dsPBRMaterialData.PbrClearcoatAmount = new AnimatableFloat
				{
					DefaultValue = dspbrAppearanceProps.Clearcoat
				};
				dsPBRMaterialData.PbrClearcoatRoughness = new AnimatableFloat
				{
					DefaultValue = dspbrAppearanceProps.ClearcoatRoughness
				};
				dsPBRMaterialData.FlipFlopColor = new AnimatableFloat4
				{
					DefaultValue = new Float4(dspbrAppearanceProps.FlipFlopColor, 1f)
				};
				dsPBRMaterialData.AttenuationDistance = new AnimatableFloat
				{
					DefaultValue = dspbrAppearanceProps.AttenuationDistance
				};
				dsPBRMaterialData.AttenuationColor = new AnimatableFloat4
				{
					DefaultValue = new Float4(dspbrAppearanceProps.AttenuationColor, 1f)
				};
				dsPBRMaterialData.SubSurfaceColor = new AnimatableFloat4
				{
					DefaultValue = new Float4(dspbrAppearanceProps.SubsurfaceColor, 1f)
				};
				dsPBRMaterialData.AbbeNumber = new AnimatableFloat
				{
					DefaultValue = dspbrAppearanceProps.AbbeNumber
				};
				dsPBRMaterialData.MetalFlakeColor = new AnimatableFloat4
				{
					DefaultValue = new Float4(dspbrAppearanceProps.FlakeColor, 1f)
				};
				dsPBRMaterialData.MetalCoverage = new AnimatableFloat
				{
					DefaultValue = dspbrAppearanceProps.FlakeCoverage
				};
				dsPBRMaterialData.MetalRoughness = new AnimatableFloat
				{
					DefaultValue = dspbrAppearanceProps.FlakeRoughness
				};
				dsPBRMaterialData.MetalDistribution = new AnimatableFloat
				{
					DefaultValue = dspbrAppearanceProps.FlakeSize
				};
				dsPBRMaterialData.Translucency = new AnimatableFloat
				{
					DefaultValue = dspbrAppearanceProps.Translucency
				};
				dsPBRMaterialData.TranslucencyColor = new AnimatableFloat4
				{
					DefaultValue = new Float4(dspbrAppearanceProps.TranslucencyColor, 1f)
				};
				dsPBRMaterialData.ThinFilmAmount = new AnimatableFloat
				{
					DefaultValue = dspbrAppearanceProps.ThinFilm
				};
				dsPBRMaterialData.ThinFilmThickness = new AnimatableFloat
				{
					DefaultValue = dspbrAppearanceProps.ThinFilmThickness
				};
				dsPBRMaterialData.ThinFilmIOR = new AnimatableFloat
				{
					DefaultValue = dspbrAppearanceProps.ThinFilmIor
				};
				return dsPBRMaterialData;
			}
			// The subtype is taken from the first of wood, textile or leather found. Substring
			// matching means "polishedwood", "satinwood" and "unfinishedwood" all give the wood
			// subtype.
			string materialSubType = "basic";
			if (hints.Contains("wood"))
			{
				materialSubType = "wood";
			}
			else if (hints.Contains("textile"))
			{
				materialSubType = "textile";
			}
			else if (hints.Contains("leather"))
			{
				materialSubType = "leather";
			}
			DsPBRMaterialData dsPBRMaterialData2 = new DsPBRMaterialData();
			dsPBRMaterialData2.Name = materialName;
			dsPBRMaterialData2.MaterialSubType = materialSubType;
			dsPBRMaterialData2.BaseColor = new AnimatableFloat4
			{
				DefaultValue = new Float4(props.MaterialColor, 1f)
			};
			dsPBRMaterialData2.PbrRoughness = new AnimatableFloat
			{
				DefaultValue = 0.15f
			};
			if (props.BlurryReflection)
			{
				dsPBRMaterialData2.PbrRoughness.DefaultValue = MathHelpers.Maximum(props.Roughness * 0.5f, 0.001f);
			}
			// Brushed metal is detected from the XML shader parameters: the shader name is matched
			// case-insensitively, "diffMapName" must match exactly, and its value only has to
			// contain "diffuse_brushed".
			if (!string.IsNullOrEmpty(shaderName) && SwRvShaderParams.TryGetValue(shaderName, out var shaderParams) && shaderParams.TryGetValue("diffMapName", out var diffuseMapName) && diffuseMapName.Contains("diffuse_brushed"))
			{
				dsPBRMaterialData2.PbrMetallic.DefaultValue = 1f;
			}
			// Later hint blocks overwrite roughness, so with several matches the last one wins.
			// Example: "leather;marble" gives 0.5, and anything containing "architectural" ends at
			// 1. These overrides also replace the blurry-reflection roughness set above.
			if (hints.Contains("polishedwood"))
			{
				dsPBRMaterialData2.PbrRoughness.DefaultValue = 1f;
				dsPBRMaterialData2.PbrClearcoatAmount.DefaultValue = 0.9f;
				dsPBRMaterialData2.PbrClearcoatRoughness.DefaultValue = 0.15f;
			}
			if (hints.Contains("satinwood"))
			{
				dsPBRMaterialData2.PbrRoughness.DefaultValue = 1f;
				dsPBRMaterialData2.PbrClearcoatAmount.DefaultValue = 0.9f;
				dsPBRMaterialData2.PbrClearcoatRoughness.DefaultValue = 0.3f;
			}
			if (hints.Contains("unfinishedwood"))
			{
				dsPBRMaterialData2.PbrRoughness.DefaultValue = 1f;
				dsPBRMaterialData2.PbrClearcoatAmount.DefaultValue = 0f;
				dsPBRMaterialData2.PbrClearcoatRoughness.DefaultValue = 0f;
			}
			if (hints.Contains("textile"))
			{
				dsPBRMaterialData2.PbrRoughness.DefaultValue = 0.5f;
				dsPBRMaterialData2.SheenRoughness.DefaultValue = 0.3f;
			}
			if (hints.Contains("leather"))
			{
				dsPBRMaterialData2.PbrRoughness.DefaultValue = 0.15f;
			}
			if (hints.Contains("brick"))
			{
				dsPBRMaterialData2.PbrRoughness.DefaultValue = 1f;
			}
			if (hints.Contains("marble"))
			{
				dsPBRMaterialData2.PbrRoughness.DefaultValue = 0.5f;
			}
			if (hints.Contains("paving"))
			{
				dsPBRMaterialData2.PbrRoughness.DefaultValue = 1f;
			}
			if (hints.Contains("pattern"))
			{
				dsPBRMaterialData2.PbrRoughness.DefaultValue = 0.3f;
			}
			if (hints.Contains("architectural"))
			{
				dsPBRMaterialData2.PbrRoughness.DefaultValue = 1f;
			}
			return dsPBRMaterialData2;
		}
		/// <summary>
		/// True only when the file name without extension ends in "color" and MaterialId is 0.
		/// EndsWith is case-sensitive, so "Color.p2m" gives false. A null or blank name returns
		/// false before Path is called.
		/// </summary>
		private static bool IsLegacyOrColorAppearance(string rvFileName, AppearanceProps props)
		{
			if (string.IsNullOrWhiteSpace(rvFileName))
			{
				return false;
			}
			return Path.GetFileNameWithoutExtension(rvFileName).EndsWith("color") && props.MaterialId == 0;
		}
	}
}
