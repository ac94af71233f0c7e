/*
 * Fills the texture slots of a MaterialData from appearance and texture properties. When the
 * appearance props are DspbrAppearanceProps, each named texture path is resolved and mapped on its
 * own and the method returns. Otherwise one source image is chosen from the surface finish, the
 * hint string stored for rvFileName and the shader parameter table, then mapped and paired with a
 * bump texture from ConvertBumpTexture. Substring tests on the hint string decide whether that
 * image goes to the diffuse, specular or transparency slot, or is borrowed from the bump image,
 * and AddTintToTextures then sets the color gains. AddMappingToTexture must run on the image
 * before ConvertBumpTexture, because the bump texture copies its tiling, shift, rotation and
 * procedural mapping from it.
 */
using Microsoft.Win32;
using Daldarix.Exchange.Scene.Types;
using Daldarix.Exchange.Scene.Types.Materials;
using Float2 = Daldarix.Exchange.Common.Types.Float2;
using Float3 = Daldarix.Exchange.Common.Types.Float3;
using Float4 = Daldarix.Exchange.Common.Types.Float4;
using Matrix34 = Daldarix.Exchange.Common.Types.Matrix34;
using PathSettings = Daldarix.Common.Base.PathSettings;
using Matrix44 = Daldarix.Exchange.Common.Types.Matrix44;
using StreamOperations = Daldarix.Common.Base.General.StreamOperations;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Daldarix.Exchange.SolidWorksUtils
{
    /// <summary>
    /// Utils for adding texture to material
    /// </summary>
    public static class TextureUtils
    {
        /// <summary>
        /// Scale values are multiplied by this, so a scale of 10 becomes a tile of 0.254.
        /// </summary>
        public const float MetersPerInch = 0.0254f;
        /// <summary>
        /// The reciprocal of MetersPerInch, used for translations and face widths, so 0.01 becomes
        /// a shift of 0.3937.
        /// </summary>
        public const float InchesPerMeter = 39.37008f;
        /// <summary>
        /// Add textures to one material appearance
        /// </summary>
        /// <param name="materialData"></param>
        /// <param name="shaderName"></param>
        /// <param name="rvFileName"></param>
        /// <param name="textureProps"></param>
        /// <param name="appProps"></param>
        /// <param name="environmentFloorSize"></param>
        public static void AddTexturesToAppearance(MaterialData materialData, string shaderName, string rvFileName, string fileName, string solidWorksInstallationDir, TextureProps textureProps, IUserTextureImageAccessor userTextureImageAccessor, AppearanceProps appProps, float environmentFloorSize = 1)
        {
            // The cast gives null for any other props type, and that case takes the hint-driven
            // path below.
            var dspbrAppProps = appProps as DspbrAppearanceProps;
            if (null != dspbrAppProps)
            {
                // The scale is divided before any texture below is built, so every texture in this
                // branch shares it; for example, a scale of (2, 2) with a factor of 4 becomes
                // (0.5, 0.5).
                textureProps.Scale = new Float2(textureProps.Scale.X / dspbrAppProps.Rv2DspbrTextureScale, textureProps.Scale.Y / dspbrAppProps.Rv2DspbrTextureScale);
                if (!String.IsNullOrEmpty(dspbrAppProps.AlbedoTexture))
                {
                    // An empty path leaves the slot untouched. A path that does not resolve still
                    // yields a TextureData, with a null Source and the mapping applied.
                    materialData.DiffuseTextureData = GetTextureDataFromImage(dspbrAppProps.AlbedoTexture, fileName, solidWorksInstallationDir, false, userTextureImageAccessor, textureProps);
                    // The albedo gain stays as set because this branch returns without calling
                    // AddTintToTextures.
                    materialData.DiffuseTextureData.ColorGainRgb = dspbrAppProps.Albedo;
                }
                if (!string.IsNullOrEmpty(dspbrAppProps.RoughnessTexture))
                {
                    materialData.RoughnessTextureData = GetTextureDataFromImage(dspbrAppProps.RoughnessTexture, fileName, solidWorksInstallationDir, false, userTextureImageAccessor, textureProps);
                }
                if (!string.IsNullOrEmpty(dspbrAppProps.NormalTexture))
                {
                    materialData.BumpTextureData = GetTextureDataFromImage(dspbrAppProps.NormalTexture, fileName, solidWorksInstallationDir, false, userTextureImageAccessor, textureProps);
                }
                if (!string.IsNullOrEmpty(dspbrAppProps.CutoutOpacityTexture))
                {
                    materialData.TransparencyTextureData = GetTextureDataFromImage(dspbrAppProps.CutoutOpacityTexture, fileName, solidWorksInstallationDir, false, userTextureImageAccessor, textureProps);
                }
                if (!string.IsNullOrEmpty(dspbrAppProps.ClearcoatNormalTexture))
                {
                    materialData.ClearCoatNormalTextureData = GetTextureDataFromImage(dspbrAppProps.ClearcoatNormalTexture, fileName, solidWorksInstallationDir, false, userTextureImageAccessor, textureProps);
                }
                if (!string.IsNullOrEmpty(dspbrAppProps.DisplacementTexture))
                {
                    materialData.DisplacementTextureData = GetTextureDataFromImage(dspbrAppProps.DisplacementTexture, fileName, solidWorksInstallationDir, false, userTextureImageAccessor, textureProps);
                }
                if (!string.IsNullOrEmpty(dspbrAppProps.ThinFilmThicknessTexture))
                {
                    materialData.ThinFilmThicknessTextureData = GetTextureDataFromImage(dspbrAppProps.ThinFilmThicknessTexture, fileName, solidWorksInstallationDir, false, userTextureImageAccessor, textureProps);
                }
                // The return skips the hint, bump and tint logic below, so DSPBR materials keep
                // only the slots filled here.
                return;
            }
            // A missing entry becomes the empty string, so the many Contains tests below are
            // simply false instead of throwing.
            string swHints;
            if (!AppearanceUtils.SwMaterialHints.TryGetValue(rvFileName, out swHints))
            {
                swHints = string.Empty;
            }
            var texture = new TextureData();
            // Picks the primary image. A null result from the resolver leaves Source null, which
            // lets the shader-table fallback below supply the image.
            switch (textureProps.SurfaceFinish)
            {
                case SurfaceFinishShaderType.ChainLink:
                    {
                        // Chain link always uses a built-in wire image, whatever
                        // textureProps.Filename holds.
                        texture.Source = ImageUtils.TryResolveImage(@"Images\textures\pheno_support\wire_bw.bmp", fileName, solidWorksInstallationDir, true);
                        break;
                    }
                case SurfaceFinishShaderType.Default:
                    {
                        // The perforatedRubber hint replaces the user image with a built-in
                        // stencil. The same hint later suppresses the TextureScale multiplication
                        // and routes the image to transparency.
                        if (swHints.Contains("perforatedRubber"))
                        {
                            texture.Source = ImageUtils.TryResolveImage(@"Images\textures\rubber\perforated stencil.jpg", fileName, solidWorksInstallationDir, true);
                        }
                        else
                        {
                            var uri = ImageUtils.TryResolveOrExtractImage(textureProps.Filename, fileName, solidWorksInstallationDir, false, userTextureImageAccessor);
                            if (uri != null)
                            {
                                texture.Source = uri;
                            }
                        }
                        break;
                    }
                default:
                    {
                        var uri = ImageUtils.TryResolveOrExtractImage(textureProps.Filename, fileName, solidWorksInstallationDir, false, userTextureImageAccessor);
                        if (uri != null)
                        {
                            texture.Source = uri;
                        }
                    }
                    break;
            }
            // This stays 1, so the later TileS and TileT multiplications change nothing unless the
            // shader table supplies TextureScale.
            var textureScale = 1.0f;
            Dictionary<string, string> paramList;
            string imageFileName;
            // The fallback runs only when no image was resolved and the shader has both a table
            // entry and a diffMapName key.
            if (texture.Source == null && AppearanceUtils.SwRvShaderParams.TryGetValue(shaderName, out paramList) && paramList.TryGetValue("diffMapName", out imageFileName))
            {
                texture.Source = ImageUtils.TryResolveImage(imageFileName, fileName, solidWorksInstallationDir, true);
                string textureScaleStr;
                if (paramList.TryGetValue("TextureScale", out textureScaleStr))
                {
                    // The stored text is parsed with the invariant culture; bad text throws here.
                    textureScale = Convert.ToSingle(textureScaleStr, System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            // Mapping has to be done here, before the bump is built, because ConvertBumpTexture
            // copies these values from texture.
            AddMappingToTexture(texture, textureProps);
            // The bump is scaled by textureScale only when its file name came from the shader
            // table, since its tiling was copied before the scale below is applied to texture.
            var bumpTexture = ConvertBumpTexture(texture, textureProps, shaderName, fileName, solidWorksInstallationDir, swHints, textureScale, userTextureImageAccessor);
            bool fromBump = false;
            // For hole finishes, and for Default with the textureAsAlpha hint, an empty diffuse
            // image borrows the bump image, and the bump is then not stored as BumpTextureData. In
            // every other case the bump result is stored, even when it is null.
            switch (textureProps.SurfaceFinish)
            {
                case SurfaceFinishShaderType.CircularHoles:
                case SurfaceFinishShaderType.DiamondHoles:
                case SurfaceFinishShaderType.FromFileHoles:
                    {
                        if ((texture.Source == null) && (bumpTexture?.Source != null))
                        {
                            texture.Source = bumpTexture.Source;
                            // Takes the first three components of the default color as the RGB
                            // gain.
                            texture.ColorGainRgb = materialData.DefaultColor.DefaultValue.XYZ; //XYZ -- to extract RGB
                            fromBump = true;
                        }
                    }
                    break;
                default:
                    {
                        if (textureProps.SurfaceFinish == SurfaceFinishShaderType.Default && swHints.Contains("textureAsAlpha"))
                        {
                            if ((texture.Source == null) && (bumpTexture?.Source != null))
                            {
                                texture.Source = bumpTexture.Source;
                                texture.ColorGainRgb = materialData.DefaultColor.DefaultValue.XYZ; //XYZ -- to extract RGB
                                fromBump = true;
                            }
                        }
                        else
                        {
                            // A null bump result overwrites any bump texture already on the
                            // material.
                            materialData.BumpTextureData = bumpTexture;
                        }
                    }
                    break;
            }

            // For example, a TextureScale of 2 doubles both tiles, which are already negative when
            // mirrored, except for perforatedRubber materials.
            if (!swHints.Contains("perforatedRubber"))
            {
                texture.TileS *= textureScale;
                texture.TileT *= textureScale;
            }
            // With no image, no slot is set here and AddTintToTextures is skipped.
            if (texture.Source != null)
            {
                // A borrowed bump image serves as both the transparency mask, cloned without alpha
                // or inversion, and the diffuse map.
                if (fromBump)
                {
                    materialData.TransparencyTextureData = texture.Clone();
                    materialData.TransparencyTextureData.EnableTransparencyFromAlpha = false;
                    materialData.TransparencyTextureData.EnableInversion = false;
                    materialData.DiffuseTextureData = texture;
                }
                else if (swHints.Contains("chainlink") || swHints.Contains("perforatedRubber") || textureProps.SurfaceFinish == SurfaceFinishShaderType.ChainLink)
                {
                    // Chain link and perforated materials use the image only as an inverted
                    // transparency mask, so no diffuse slot is set.
                    materialData.TransparencyTextureData = texture.Clone();
                    materialData.TransparencyTextureData.EnableTransparencyFromAlpha = false;
                    materialData.TransparencyTextureData.EnableInversion = true;
                }
                else
                {
                    // Materials with flakes get no diffuse, specular or faded-floor assignment
                    // here; only the tint step runs.
                    if (!swHints.Contains("hasFlakes"))
                    {
                        var metalMat = materialData as MetalMaterialData;
                        var anisotropicMat = materialData as AnisotropicMaterialData;
                        // Both metal and anisotropic materials take this branch. Diffuse is set
                        // for them only when the image path contains "galvanized".
                        if (metalMat != null || anisotropicMat != null)
                        {
                            // Metals don't use a diffuse map, but this parameter is needed for extracting the base color of metallics
                            // Except when there's a specific metallic value texture which is galvanized steel.  Need the diffuse texture to display correctly.
                            if (texture.Source.ToString().Contains("galvanized"))
                                materialData.DiffuseTextureData = texture;

                            // SpecularMap = DiffuseMap because most textures are based on specular work flows and just a diffuse map is correct but not pretty.

                            if (!(texture.Source.ToString().Contains("diffusescratch.dds")))
                            {
                                // A clone is used so that later edits to the specular entry, such
                                // as IsActive or Amplification, do not change the diffuse texture
                                // when both come from the same image.
                                materialData.SpecularTextureData = texture.Clone();
                                if (swHints.Contains("brushed"))
                                {
                                    // Until direction is handled more appropriately, an active brushed texture does not look right.
                                    materialData.SpecularTextureData.IsActive = false;
                                }
                            }


                            // The boost applies only when a specular map was made and no bump
                            // texture was stored earlier in this method.
                            if (materialData.BumpTextureData == null && materialData.SpecularTextureData != null)
                                materialData.SpecularTextureData.Amplification = 2; // To make some objects look better
                        }
                        else if (!swHints.Contains("ignoreLegacyFleckTexture"))
                        {
                            // Non-metal materials get the image as a modulated diffuse map unless
                            // the ignoreLegacyFleckTexture hint is present.
                            materialData.DiffuseTextureData = texture;
                            materialData.DiffuseTextureData.EnableModulation = true;
                        }
                        // The faded-floor hint replaces any transparency texture with a generated
                        // alpha image sized by environmentFloorSize.
                        if (swHints.Contains("fadedfloor"))
                        {
                            var textureData = CreateFadedFloorAlpha(texture, environmentFloorSize);

                            materialData.TransparencyTextureData = textureData;
                        }
                    }
                }
                // This runs after all slots are chosen, so the diffuse gain always ends as the
                // default color and every other present slot ends as white.
                AddTintToTextures(materialData);
            }
        }

        /// <summary>
        /// Clean up procedural texture data on all texture images of a material.
        /// </summary>
        /// <param name="material"></param>
        public static void ClearProceduralMappingData(MaterialData material)
        {
            // A null material is ignored. Only the diffuse, specular, bump and transparency slots
            // are reset; the other slots keep their procedural mapping.
            if (material == null)
                return;

            ClearProceduralMappingData(material.DiffuseTextureData);
            ClearProceduralMappingData(material.SpecularTextureData);
            ClearProceduralMappingData(material.BumpTextureData);
            ClearProceduralMappingData(material.TransparencyTextureData);
        }

        #region private methods

        /// <summary>
        /// Add mapping to texture
        /// </summary>
        /// <param name="texture"></param>
        /// <param name="texProps"></param>
        private static void AddMappingToTexture(TextureData texture, TextureProps texProps)
        {
            // Tiling is converted with MetersPerInch and shift with InchesPerMeter, and the angle
            // goes from degrees to radians. For example, scale 10, translation 0.01 and angle 90
            // give a tile of 0.254, a shift of 0.3937 and a rotation of about 1.5708.
            texture.TileS = texProps.Scale.X * MetersPerInch;
            texture.TileT = texProps.Scale.Y * MetersPerInch;
            texture.ShiftS = texProps.Trans.X * InchesPerMeter;
            texture.ShiftT = texProps.Trans.Y * InchesPerMeter;
            texture.Rotation = texProps.Angle * (float)(Math.PI / 180);
            texture.UvTransform = TextureData.UvTransformType.Custom;
            // The two mirror flags work in opposite senses: S flips when MirrorVertical is set,
            // but T flips when MirrorHorizontal is not set, so an unmirrored texture has a
            // negative TileT.
            if (texProps.MirrorVertical)
            {
                texture.TileS = -texture.TileS;
            }
            if (!texProps.MirrorHorizontal)
            {
                texture.TileT = -texture.TileT;
            }
            // Uv, and any value not listed, adds no procedural mapping here.
            switch (texProps.MappingMode)
            {
                case TextureMappingMode.Sphere:
                    {
                        AddSphericalMappingToTexture(texture, texProps);
                        break;
                    }
                case TextureMappingMode.Cylinder:
                    {
                        AddCylindricalMappingToTexture(texture, texProps);
                        break;
                    }
                case TextureMappingMode.Box:
                    {
                        AddBoxMappingToTexture(texture, texProps);
                        break;
                    }
                case TextureMappingMode.Project:
                    {
                        AddProjectionMappingToTexture(texture, texProps);
                        break;
                    }
            }
        }

        /// <summary>
        /// Convert texture file to bump texture
        /// </summary>
        /// <param name="texture"></param>
        /// <param name="textureProps"></param>
        /// <param name="shaderName"></param>
        /// <returns></returns>
        private static TextureData ConvertBumpTexture(TextureData texture, TextureProps textureProps, string shaderName, string fileName, string solidWorksInstallationDir, string hints, float scale, IUserTextureImageAccessor userTextureImageAccessor)
        {
            var surfaceFinish = textureProps.SurfaceFinish;
            // Only a Default finish can be overridden by the hints. For example,
            // "a;surfaceFinish=3;b" yields the text "3", which becomes Brushed, and any parse
            // failure is swallowed so the finish stays Default.
            if ((surfaceFinish == SurfaceFinishShaderType.Default) && (hints != null))
            {
                try
                {
                    var surfaceFinishIndex = hints.IndexOf("surfaceFinish=", StringComparison.Ordinal);
                    if (surfaceFinishIndex >= 0)
                    {
                        surfaceFinish = (SurfaceFinishShaderType)Convert.ToInt32(hints.Substring(surfaceFinishIndex + "surfaceFinish=".Length).Split(';')[0], System.Globalization.CultureInfo.InvariantCulture);
                    }
                }
                catch (Exception)
                {
                }
            }
            // GetBumpFileName returns null when textureProps is null, and an empty string for None
            // or for a knurl number of 0.
            string bumpFilename = GetBumpFileName(surfaceFinish, textureProps, shaderName);
            // Because && binds before ||, this reads as (hints non-null and containing chainlink)
            // or a ChainLink finish. Either case overrides any name GetBumpFileName returned.
            if (null != hints && hints.Contains("chainlink") || surfaceFinish == SurfaceFinishShaderType.ChainLink)
            {
                bumpFilename = @"Images\textures\pheno_support\wire_bump.bmp";
            }

            bool fromDictionary = false;
            Dictionary<string, string> paramList;
            // A null or empty name, including the empty string that None produces, falls back to
            // the shader table's normalMapName. A failed key lookup sets bumpFilename to null
            // through the out parameter.
            if (string.IsNullOrEmpty(bumpFilename) && !string.IsNullOrEmpty(shaderName) && AppearanceUtils.SwRvShaderParams.TryGetValue(shaderName, out paramList))
            {
                fromDictionary = paramList.TryGetValue("normalMapName", out bumpFilename);
            }
            // No resolvable file means no bump texture, and the caller then stores null in
            // BumpTextureData.
            var uri = ImageUtils.TryResolveOrExtractImage(bumpFilename, fileName, solidWorksInstallationDir, true, userTextureImageAccessor);
            if (uri == null)
                return null;
            if (!string.IsNullOrWhiteSpace(hints))
            {
                // The fakeRVBumpTexture hint discards the bump, but only when the finish is still
                // Default after the hint override above.
                if (hints.Contains("fakeRVBumpTexture") && surfaceFinish == SurfaceFinishShaderType.Default)
                {
                    return null;
                }
            }
            // Copies the mapping that AddMappingToTexture already set on the diffuse texture, so
            // both textures stay aligned.
            var bumpTexture = new TextureData()
            {
                Source = uri,
                TileS = texture.TileS,
                TileT = texture.TileT,
                ShiftS = texture.ShiftS,
                ShiftT = texture.ShiftT,
                Rotation = texture.Rotation,
                ProceduralMapping = texture.ProceduralMapping,
                ProceduralMappingTransform = texture.ProceduralMappingTransform,
                UvTransform = texture.UvTransform
            };
            // Only table-sourced bump files take TextureScale. User or finish files keep the
            // diffuse tiling as it was before scaling.
            if (fromDictionary)
            {
                bumpTexture.TileS *= scale;
                bumpTexture.TileT *= scale;
            }
            // The modifiers stack in the order shown. brushedfine first sets an absolute strength,
            // and the other hints then scale that value. For example, a strength of 0.001 with
            // doubleBump and halfBump stays 0.001.
            var tempBumpStrenght = textureProps.BumpStrength;
            if (!string.IsNullOrWhiteSpace(hints))
            {
                if (hints.Contains("brushedfine"))
                {
                    tempBumpStrenght = 0.000025f;
                }
                if (hints.Contains("badBumpHeight"))
                {
                    tempBumpStrenght /= 100;
                }
                if (hints.Contains("doubleBump"))
                {
                    tempBumpStrenght *= 2;
                }
                if (hints.Contains("tripleBump"))
                {
                    tempBumpStrenght *= 3;
                }
                if (hints.Contains("quintupleBump"))
                {
                    tempBumpStrenght *= 5;
                }
                if (hints.Contains("halfBump"))
                {
                    tempBumpStrenght /= 2;
                }
                if (hints.Contains("quarterBump"))
                {
                    tempBumpStrenght /= 4;
                }
            }
            // The strength is multiplied by 2000, so 0.001 gives 2 and the brushedfine value of
            // 0.000025 gives 0.05.
            bumpTexture.Amplification = tempBumpStrenght * 1000 * 2;
            // The extension of the resolved URI path is compared case-insensitively. DDS files are
            // excluded from normal-map conversion and every other format is marked for it.
            bumpTexture.DoNormalMapConversion = Path.GetExtension(bumpTexture.Source.AbsolutePath).ToLowerInvariant() != ".dds";
            return bumpTexture;
        }

        #region create faded floor alpha
        /// <summary>
        /// CreateFadedFloorAlpha
        /// </summary>
        /// <param name="texture">diffuse texture data</param>
        /// <returns></returns>
        private static TextureData CreateFadedFloorAlpha(TextureData texture, float envFloorSize)
        {
            string tempFile = "faded_floor_alpha.png";
            // The alpha image is written once into the TempViz folder from an embedded resource. A
            // file already present under that name is reused as is.
            var tempFilePath = Path.Combine(PathSettings.FolderPaths.TempViz, tempFile);
            if (!File.Exists(tempFilePath))
            {
                StreamOperations.WriteStreamToFile(Assembly.GetExecutingAssembly().GetManifestResourceStream("Daldarix.Exchange.SolidWorksUtils.Resources.faded_floor_alpha.png"), tempFilePath);
            }
            var textureData = new TextureData
            {
                Source = new Uri(tempFilePath)
            };
            if (textureData.Source != null)
            {
                // For a floor size of 2, the tiles are 0.0127, ShiftS is 39.37008 - 0.5 = 38.87008
                // and ShiftT is -(39.37008 + 0.5) = -39.87008.
                textureData.TileS = MetersPerInch / envFloorSize;
                textureData.TileT = MetersPerInch / envFloorSize;
                textureData.ShiftS = InchesPerMeter * (envFloorSize / 2) - 0.5f;
                textureData.ShiftT = -(InchesPerMeter * (envFloorSize / 2) + 0.5f);
                // Rotation and procedural mapping come from the diffuse texture, so the alpha
                // follows the same projection.
                textureData.Rotation = texture.Rotation;
                textureData.ProceduralMapping = texture.ProceduralMapping;
                textureData.ProceduralMappingTransform = texture.ProceduralMappingTransform;
                textureData.UvTransform = texture.UvTransform;
            }
            return textureData;
        }
        #endregion
        #region Add procedural mapping to texture

        /// <summary>
        /// Add spherical mapping to texture
        /// </summary>
        /// <param name="texture"></param>
        /// <param name="textureProps"></param>
        private static void AddSphericalMappingToTexture(TextureData texture,
            TextureProps textureProps)
        {
            // The face width is converted with InchesPerMeter. For example, a FaceWidth of 0.1
            // gives 3.937.
            var faceWidth = textureProps.FaceWidth * InchesPerMeter;

            // Tiling is multiplied by the face width and shift is divided by it, so for the
            // spherical projection the tile spans the face width.
            texture.TileS *= faceWidth; // Scale
            texture.ShiftS /= faceWidth;

            texture.TileT *= faceWidth;
            texture.ShiftT /= faceWidth;

            // This flips S again, on top of any MirrorVertical flip done earlier, and offsets the
            // shift by one full tile.
            texture.TileS = -texture.TileS; // Mirror vertical
            texture.ShiftS = -texture.ShiftS - 1.0f;

            texture.Rotation = -texture.Rotation; // Rotate

            // The frame uses Center as its origin, UDir as C and VDir as B. MetersPerInch times
            // the converted face width gives back FaceWidth, so each axis is scaled by 0.5 times
            // FaceWidth, for example 0.05 for a FaceWidth of 0.1, with C negated.
            var matrix = new Matrix34 { D = textureProps.Center, C = textureProps.UDir, B = textureProps.VDir };
            matrix.C = matrix.C * -0.5f * MetersPerInch * faceWidth;
            matrix.B = matrix.B * 0.5f * MetersPerInch * faceWidth;
            // The third axis is perpendicular to B and C, and its length is the mean of their
            // lengths. The frame then goes through BuildInvertedMatrix before it is stored.
            matrix.A = Float3.Cross(matrix.B, matrix.C).Normalized() * ((matrix.B.Magnitude() + matrix.C.Magnitude()) * 0.5f);
            matrix = Matrix34.BuildInvertedMatrix(matrix);

            texture.ProceduralMapping = TextureData.ProceduralMappingType.Sphere;
            texture.ProceduralMappingTransform = matrix.ToMatrix44();
        }

        /// <summary>
        /// Add cylindrical mapping to texture
        /// </summary>
        /// <param name="texture"></param>
        /// <param name="textureProps"></param>
        private static void AddCylindricalMappingToTexture(TextureData texture,
            TextureProps textureProps)
        {
            // Same face-width scaling as the spherical case. The differences are that T is
            // mirrored instead of S, and its shift is offset by half a tile.
            var faceWidth = textureProps.FaceWidth * InchesPerMeter;

            texture.TileS *= faceWidth; // Scale
            texture.ShiftS /= faceWidth;

            texture.TileT *= faceWidth;
            texture.ShiftT /= faceWidth;

            texture.Rotation = -texture.Rotation; // Rotate

            texture.TileT = -texture.TileT; // Mirror horizontal
            texture.ShiftT = -texture.ShiftT - 0.5f;

            // The frame is built exactly as in the spherical mapping: origin at Center, axes of
            // 0.5 times FaceWidth, and a perpendicular third axis.
            var matrix = new Matrix34 { D = textureProps.Center, C = textureProps.UDir, B = textureProps.VDir };
            matrix.C = matrix.C * -0.5f * MetersPerInch * faceWidth;
            matrix.B = matrix.B * 0.5f * MetersPerInch * faceWidth;
            matrix.A = Float3.Cross(matrix.B, matrix.C).Normalized() * ((matrix.B.Magnitude() + matrix.C.Magnitude()) * 0.5f);
            matrix = Matrix34.BuildInvertedMatrix(matrix);

            texture.ProceduralMapping = TextureData.ProceduralMappingType.Cylinder;
            texture.ProceduralMappingTransform = matrix.ToMatrix44();
        }

        /// <summary>
        /// Add box mapping to texture
        /// </summary>
        /// <param name="texture"></param>
        /// <param name="textureProps"></param>
        private static void AddBoxMappingToTexture(TextureData texture,
            TextureProps textureProps)
        {
            texture.TileS = texture.TileS; // Scale
            // Box mapping ignores FaceWidth. S shifts by half a tile and T is negated, which
            // cancels the default T flip from AddMappingToTexture.
            texture.ShiftS -= 0.5f;

            texture.TileT = -texture.TileT;
            texture.ShiftT = -texture.ShiftT - 0.5f;

            // Here UDir is axis A and VDir is axis C, each scaled by half of MetersPerInch with C
            // negated. B is their cross product, scaled to the mean of their lengths.
            var matrix = new Matrix34 { D = textureProps.Center, A = textureProps.UDir, C = textureProps.VDir };
            matrix.A = matrix.A * 0.5f * MetersPerInch;
            matrix.C = matrix.C * -0.5f * MetersPerInch;
            matrix.B = Float3.Cross(matrix.C, matrix.A).Normalized() * ((matrix.C.Magnitude() + matrix.A.Magnitude()) * 0.5f);
            matrix = Matrix34.BuildInvertedMatrix(matrix);

            texture.ProceduralMapping = TextureData.ProceduralMappingType.Box;
            texture.ProceduralMappingTransform = matrix.ToMatrix44();
        }

        /// <summary>
        /// Add projection mapping to texture
        /// </summary>
        /// <param name="texture"></param>
        /// <param name="textureProps"></param>
        private static void AddProjectionMappingToTexture(TextureData texture,
            TextureProps textureProps)
        {
            texture.TileS = texture.TileS; // Scale
            // The projection centers both shifts by half a tile and mirrors neither axis.
            texture.ShiftS -= 0.5f;

            texture.TileT = texture.TileT;
            texture.ShiftT -= 0.5f;

            var matrix = new Matrix34 { D = textureProps.Center, A = textureProps.UDir, C = textureProps.VDir };
            matrix.A = matrix.A * 0.5f * MetersPerInch;
            // Unlike box mapping, C is not negated here, and the mapping type is set to Ortho.
            matrix.C = matrix.C * 0.5f * MetersPerInch;
            matrix.B = Float3.Cross(matrix.C, matrix.A).Normalized() * ((matrix.C.Magnitude() + matrix.A.Magnitude()) * 0.5f);
            matrix = Matrix34.BuildInvertedMatrix(matrix);

            texture.ProceduralMapping = TextureData.ProceduralMappingType.Ortho;
            texture.ProceduralMappingTransform = matrix.ToMatrix44();
        }

        #endregion

        #region Texture Bump File RB Paths

        /// <summary>
        /// Get RB bump file name by SW finish type
        /// </summary>
        /// <param name="surfaceFinishShaderType"></param>
        /// <param name="textureProps"></param>
        /// <param name="shaderName"></param>
        /// <returns></returns>
        public static string GetBumpFileName(SurfaceFinishShaderType surfaceFinishShaderType, TextureProps textureProps, string shaderName)
        {
            // Returns null for missing props, empty for None or a knurl number of 0, and otherwise
            // a path that starts with a backslash for ImageUtils to resolve.
            if (textureProps == null)
                return null;
            string bumpFilename = null;
            switch (surfaceFinishShaderType)
            {
                case SurfaceFinishShaderType.None:
                    {
                        bumpFilename = string.Empty;

                        break;
                    }
                case SurfaceFinishShaderType.Brushed:
                    {
                        bumpFilename = @"\images\textures\surfacefinishes\swbrushed_bump.jpg";

                        break;
                    }
                case SurfaceFinishShaderType.Cast:
                    {
                        bumpFilename = @"\images\textures\surfacefinishes\swcast_bump.jpg";

                        break;
                    }
                case SurfaceFinishShaderType.Wrought:
                    {
                        bumpFilename = @"\images\textures\surfacefinishes\swwrought_bump.jpg";

                        break;
                    }
                case SurfaceFinishShaderType.Machined:
                    {
                        bumpFilename = @"\images\textures\surfacefinishes\swmachined_bump.jpg";

                        break;
                    }
                case SurfaceFinishShaderType.Burnished:
                    {
                        bumpFilename = @"\images\textures\surfacefinishes\swburnished_bump.jpg";

                        break;
                    }
                case SurfaceFinishShaderType.Sandblasted:
                    {
                        bumpFilename = @"\images\textures\surfacefinishes\swsand_bump.jpg";

                        break;
                    }
                case SurfaceFinishShaderType.Rough1:
                    {
                        bumpFilename = @"\images\textures\surfacefinishes\swrough1_bump.jpg";

                        break;
                    }
                case SurfaceFinishShaderType.Rough2:
                    {
                        bumpFilename = @"\images\textures\surfacefinishes\swrough2_bump.jpg";

                        break;
                    }
                case SurfaceFinishShaderType.Knurled:
                    {
                        // A knurl number of 0 gives no file. For example, 3 gives
                        // swknurled3_bump.png.
                        bumpFilename = textureProps.KnurlFileNumber != 0
                            ? string.Format(@"\images\textures\surfacefinishes\swknurled{0}_bump.png", textureProps.KnurlFileNumber)
                            : string.Empty;

                        break;
                    }
                case SurfaceFinishShaderType.TreadPlate2:
                    {
                        bumpFilename = @"\images\textures\surfacefinishes\swtreadplate_bump.png";

                        break;
                    }
                case SurfaceFinishShaderType.TreadPlate:
                    {
                        bumpFilename = @"\images\textures\surfacefinishes\treadplate_bump.jpg";

                        break;
                    }
                case SurfaceFinishShaderType.DiamondTreadPlate:
                    {
                        bumpFilename = @"\images\textures\surfacefinishes\swdiamondtread_bump.png";

                        break;
                    }
                case SurfaceFinishShaderType.Dimpled:
                    {
                        // There is no zero check here, so a DimpleFileNumber of 0 gives
                        // swdimple0_bump.png.
                        bumpFilename = string.Format(@"\images\textures\surfacefinishes\swdimple{0}_bump.png", textureProps.DimpleFileNumber);

                        break;
                    }
                case SurfaceFinishShaderType.ChainLink:
                    {
                        bumpFilename = @"\images\textures\surfacefinishes\swwire_bump.jpg";

                        break;
                    }
                // Hole finishes, plus FromFile and every value without its own case, use the
                // user's BumpFilename. Placing the Default case after this default label does not
                // affect matching.
                case SurfaceFinishShaderType.DiamondHoles:
                case SurfaceFinishShaderType.CircularHoles:
                case SurfaceFinishShaderType.FromFileHoles:
                default:
                    bumpFilename = textureProps.BumpFilename;
                    break;
                case SurfaceFinishShaderType.Default:
                    {
                        // With a null or empty shader name, Default returns null. The substring
                        // tests run in order and the first match wins, so a name containing
                        // "knurl" never reaches the carbon-fiber tests.
                        if (!String.IsNullOrEmpty(shaderName))
                        {
                            if (shaderName.Contains("knurl"))
                            {
                                bumpFilename = textureProps.KnurlFileNumber != 0
                                    ? string.Format(@"\images\textures\surfacefinishes\swknurled{0}_bump.png", textureProps.KnurlFileNumber)
                                    : string.Empty;
                            }
                            else if (shaderName.Contains("dimple"))
                            {
                                bumpFilename = string.Format(@"\images\textures\surfacefinishes\swdimple{0}_bump.png", textureProps.DimpleFileNumber);
                            }
                            // plastic mesh simulate with cutouts, no bump texture used, the texture that was passed in
                            // will be used as an alpha
                            else if (shaderName.Contains("circularmeshplastic") ||
                                shaderName.Contains("diamondmeshplastic"))
                            {
                                // Mesh plastics return the user's bump file. The hole handling in
                                // AddTexturesToAppearance can then reuse that image as the diffuse
                                // map and transparency.
                                bumpFilename = textureProps.BumpFilename;
                            }


                            else if (shaderName.Contains("carbonfiberdyneemaplain"))
                                bumpFilename = @"\images\textures\plastic\composite\cf_dyneema_plain.jpg";
                            else if (shaderName.Contains("carbonfiberinlayunidirectional"))
                                bumpFilename = @"\images\textures\plastic\composite\cf_inlay_unidirectional_bump.jpg";
                            else if (shaderName.Contains("carbonfiberepoxy"))
                                bumpFilename = @"\images\textures\plastic\composite\cf_epoxy_bump.jpg";
                            else if (shaderName.Contains("carbonfiberdesignfabric"))
                                bumpFilename = @"\images\textures\plastic\composite\cf_design_fabric_bump.jpg";
                            else if (shaderName.Contains("carbonfiberaramidfabric"))
                                bumpFilename = @"\images\textures\plastic\composite\cf_aramid_fabric_bump.jpg";

                            else
                                bumpFilename = textureProps.BumpFilename;
                        }

                        break;
                    }
            }
            return bumpFilename;
        }
        #endregion

        /// <summary>
        /// Tint the diffuse texture with the material's default color and reset the tint of all other textures
        /// </summary>
        /// <param name="materialData"></param>
        private static void AddTintToTextures(MaterialData materialData)
        {
            // This overwrites any earlier diffuse gain, including the DSPBR albedo, if this method
            // is ever called on such a material.
            if (materialData.DiffuseTextureData != null)
            {
                //this tints the diffuse texture with a value -- to RGB
                materialData.DiffuseTextureData.ColorGainRgb = materialData.DefaultColor.DefaultValue.XYZ;
            }
            // A white gain of (1, 1, 1) leaves the sampled values of the non-diffuse maps
            // unchanged.
            if (materialData.BumpTextureData != null)
            {
                materialData.BumpTextureData.ColorGainRgb = new Float3(1,1,1);
            }
            if (materialData.TransparencyTextureData != null)
            {
                //don't really need it for alpha, but make sure we have no tinting
                materialData.TransparencyTextureData.ColorGainRgb = new Float3(1, 1, 1);
            }
            if (materialData.EmissionTextureData != null)
            {
                materialData.EmissionTextureData.ColorGainRgb = new Float3(1, 1, 1);
            }
            if (materialData.AnisotropicTextureData != null)
            {
                materialData.AnisotropicTextureData.ColorGainRgb = new Float3(1, 1, 1);
            }
            if (materialData.MetallicTextureData != null)
            {
                materialData.MetallicTextureData.ColorGainRgb = new Float3(1, 1, 1);
            }
            if (materialData.RoughnessTextureData != null)
            {
                materialData.RoughnessTextureData.ColorGainRgb = new Float3(1, 1, 1);
            }
            if (materialData.SpecularTextureData != null)
            {
                materialData.SpecularTextureData.ColorGainRgb = new Float3(1, 1, 1);
            }
        }

        /// <summary>
        /// Clean up procedural texture data on an image
        /// </summary>
        /// <param name="texture"></param>
        private static void ClearProceduralMappingData(TextureData texture)
        {
            // A null slot is skipped. Otherwise the mapping is reset to None with an identity
            // transform, leaving the UV tiling and shifts unchanged.
            if (texture != null)
            {
                texture.ProceduralMapping = TextureData.ProceduralMappingType.None;
                texture.ProceduralMappingTransform = Matrix44.Identity;
            }
        }

        /// <summary>
        /// Create texture data from an image and apply the mapping
        /// </summary>
        /// <param name="originalPath"></param>
        /// <param name="fileName"></param>
        /// <param name="solidWorksInstallationDir"></param>
        /// <param name="isShaderTexture"></param>
        /// <param name="userTextureImageAccessor"></param>
        /// <param name="textureProps"></param>
        /// <returns></returns>
        private static TextureData GetTextureDataFromImage(string originalPath, string fileName, string solidWorksInstallationDir, bool isShaderTexture, IUserTextureImageAccessor userTextureImageAccessor, TextureProps textureProps)
        {
            // A TextureData is returned even when the path does not resolve, with a null Source
            // but the mapping still applied.
            var textureData = new TextureData();
            var uri = ImageUtils.TryResolveOrExtractImage(originalPath, fileName, solidWorksInstallationDir, false, userTextureImageAccessor);
            textureData.Source = uri;
            AddMappingToTexture(textureData, textureProps);
            return textureData;
        }


        #endregion
    }

    #region Texture Props

    /// <summary>
    /// Texture mapping type
    /// </summary>
    public enum TextureMappingMode
    {
        /// <summary>
        /// Numbering starts at 2. Uv is the only listed mode that AddMappingToTexture does not map
        /// procedurally.
        /// </summary>
        Uv = 2,
        Box = 3,
        Project = 4,
        Cylinder = 5,
        Sphere = 6
    }

    /// <summary>
    /// Surface finish type
    /// </summary>
    /// 
    public enum SurfaceFinishShaderType
    {
        /// <summary>
        /// These integers must stay stable, because ConvertBumpTexture converts the number after
        /// "surfaceFinish=" in the hint text directly to this enum.
        /// </summary>
        Default = 0,         // Not defined
        None = 1,
        FromFile = 2,
        Brushed = 3,
        Burnished = 4,
        Cast = 5,
        Wrought = 6,
        Machined = 7,
        Knurled = 8,
        TreadPlate = 9,
        Dimpled = 10,
        ChainLink = 11,
        Sandblasted = 12,
        Rough1 = 13,
        Rough2 = 14,
        DiamondTreadPlate = 15,
        TreadPlate2 = 16,
        /// <summary>
        /// For these three hole finishes, an empty diffuse image borrows the bump image, which also
        /// becomes the transparency mask.
        /// </summary>
        DiamondHoles = 17,
        CircularHoles = 18,
        FromFileHoles = 19,
        Undefined = 20,
        Faceted = 21,
        PCB = 22,
        Spiral = 23,
        Streaked = 24,
        Leather = 25,
        Marble = 26
    }

    #endregion
}
