/*
 * Converts an engine material into the MaterialData that the renderer consumes, and rebuilds that
 * data whenever the source material or the cutout opacity changes. UpdateMaterial is the only
 * rebuild path. It builds a fresh MaterialData, fills its texture images first, then runs one or
 * more type-specific creators, and finally applies the cutout transparency. After a rebuild that
 * produced data from a non-null material, every registered item is told to refresh and a
 * RprVizMaterialChanged event is published. The Create* methods all write into the shared Data
 * instance. Several of them read images set earlier by ApplyTextures, so that step must come
 * first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LANLETRA.ProRender.Framework.Data;
using LANLETRA.ProRender.Framework.Events;
using LANLETRA.ProRender.Framework.Maths;
using LANLETRA.ProRender.Framework.Utilities;
using LANLETRA.ProRender.Visualize.Extensions;
using LANLETRA.ProRender.Visualize.Utilities;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Material = Daldarix.Common.Interfaces.Raytrace.Data.Material;

namespace LANLETRA.ProRender.Visualize.Api {
    /// <summary>
    /// Holds one named render material and the items that use it. Data stays null until a rebuild
    /// succeeds: either a source material is present or the name starts with DefaultMaterialPrefix.
    /// </summary>
    public class RprVizMaterial {
        public string Name { get; set; }

        public MaterialData Data { get; private set; }

        /// <summary>
        /// Defaults to 1 and changes only through SetAttributes. ApplyTransparency turns it into
        /// Data.Transparency.
        /// </summary>
        public float CutoutOpacity { get; private set; }

        /// <summary>
        /// Read from the source material's hooked_material entry on each rebuild, and null when the
        /// entry or the material is absent.
        /// </summary>
        public string HookedMaterial { get; private set; }

        private Material Material { get; set; }
        private RprVizImages Images { get; set; }
        private IEventAggregator Events { get; set; }

        private const string CutoutOpacityAttribute = "cutout_opacity";
        private const string HookedMaterialAttribute = "hooked_material";
        private const string DefaultMaterialPrefix = "DefaultMaterial";
        private const string MaterialsPath = "ProRender\\materials";

        /// <summary>
        /// Items that UpdateMaterial tells to refresh after each successful rebuild. Because it is
        /// a set, registering the same item twice keeps one entry.
        /// </summary>
        private HashSet<RprVizItem> _items = new HashSet<RprVizItem>();

        public RprVizMaterial(string name, Material material, RprVizImages images, IEventAggregator events) {
            Name = name;
            Images = images;
            Events = events;

            // Must be set before Update, because the rebuild inside Update reads CutoutOpacity
            // through ApplyTransparency.
            CutoutOpacity = 1f;
            Update(material);
        }

        /// <summary>
        /// With no source material, Data is only built when the name starts with
        /// DefaultMaterialPrefix.
        /// </summary>
        public RprVizMaterial(string name, RprVizImages images, IEventAggregator events) : this(name, null, images, events) {
        }

        /// <summary>
        /// Replaces the source material and rebuilds at once. With a null material and a
        /// non-default name, the previous Data is kept and nothing is notified.
        /// </summary>
        public void Update(Material material) {
            Material = material;
            UpdateMaterial();
        }

        public void RegisterItem(RprVizItem item) {
            if (!_items.Contains(item)) {
                _items.Add(item);
            }
        }

        public void UnregisterItem(RprVizItem item) {
            if (_items.Contains(item)) {
                _items.Remove(item);
            }
        }

        /// <summary>
        /// Only the cutout_opacity entry is read. Without it, nothing is rebuilt and the current
        /// opacity stays.
        /// </summary>
        public void SetAttributes(Daldarix.Common.Interfaces.Raytrace.Data.AttributeSet attributes) {
            if (attributes.HasEntry(CutoutOpacityAttribute)) {
                CutoutOpacity = attributes.GetFloat(CutoutOpacityAttribute);
                UpdateMaterial();
            }
        }

        /// <summary>
        /// Fifth-degree polynomial remap of a roughness value. For example, r = 0 gives 0, r = 0.5
        /// gives about 0.46, and r = 1 gives about 0.76. Most callers pass twice the source
        /// roughness, so a slider value of 0.25 becomes about 0.46.
        /// </summary>
        public static float GetRoughness(float r) {
            return r * (3.767f + (float)(-19.65 * r + 58.14 * Math.Pow(r, 2.0) + -89.76 * Math.Pow(r, 3.0) + 68.9 * Math.Pow(r, 4.0) + -20.64f * Math.Pow(r, 5.0)));
        }

        /// <summary>
        /// CreateMaterial runs first, so HookedMaterial and the notifications reflect the freshly
        /// built Data.
        /// </summary>
        private void UpdateMaterial() {
            CreateMaterial();
            if (Material != null && Material.HasEntry(HookedMaterialAttribute)) {
                HookedMaterial = Material.GetString(HookedMaterialAttribute);
            } else {
                HookedMaterial = null;
            }
            // The default material has a null Material. It therefore gets Data but neither
            // notifies its items nor publishes Changed here.
            if (Material == null || Data == null) {
                return;
            }
            foreach (var item in _items) {
                item.UpdateMaterial();
            }
            Changed();
        }

        private void CreateMaterial() {
            // Leaves Data untouched, whether null or from an earlier build, when there is neither
            // a material nor a default-material name.
            if (Material == null && !Name.StartsWith(DefaultMaterialPrefix)) {
                return;
            }

            // A new instance on every rebuild, so no value from an earlier build carries over.
            Data = new MaterialData {
                Id = Name,
                Name = Name
            };

            // The default material uses no engine material, so it is created manually
            if (Material == null) {
                // CreateDefaultMaterial applies transparency itself, since this return skips the
                // ApplyTransparency call at the end.
                CreateDefaultMaterial();
                return;
            }

            // Runs before the type-specific creators because they read TransparencyImage,
            // DiffuseColorImage and the reflection images that this fills.
            ApplyTextures();

            // Create the material from each UserMaterial type
            var userMaterial = Material.UserMaterial;

            // The anisotropic, emissive and color checks are separate ifs, so every one that
            // matches runs. The chain starting at glass is an else-if sequence in which only the
            // first match runs.
            if (userMaterial is AnisotropicMaterial) {
                CreateAnisotropicMaterial(userMaterial as AnisotropicMaterial);
            }

            if (userMaterial is EmissiveMaterial) {
                CreateColorMaterial(userMaterial as ColorMaterial);
            }

            if (userMaterial is ColorMaterial) {
                CreateColorMaterial(userMaterial as ColorMaterial);
            }

            if (userMaterial is GlassMaterial) {
                CreateGlassMaterial(userMaterial as GlassMaterial);

            }

            else if (userMaterial is PlasticMaterial) {
                CreatePlasticMaterial(userMaterial as PlasticMaterial);
            }

            else if (userMaterial is MetalMaterial) {
                CreateMetalMaterial(userMaterial as MetalMaterial);
            }

            else if (userMaterial is MetallicPaintMaterial) {
                CreateMetallicPaintMaterial(userMaterial as MetallicPaintMaterial);
            }

            else if (userMaterial is MatteMaterial) {
                CreateMatteMaterial(userMaterial as MatteMaterial);
            }

            else if (userMaterial is GenericMaterial) {
                CreateGenericMaterial(userMaterial as GenericMaterial);
            }

            else if (userMaterial is PaintMaterial) {
                CreatePaintMaterial(userMaterial as PaintMaterial);
            }

            else if (userMaterial is BackscatterMaterial) {
                CreateBackscatterMaterial(userMaterial as BackscatterMaterial);
            }

            else if (userMaterial is SubsurfaceMaterial) {
                CreateSubsurfaceMaterial(userMaterial as SubsurfaceMaterial);
            }

            else if (userMaterial is PbrMaterial) {
                CreatePbrMaterial(userMaterial as PbrMaterial);
            }

            else if (userMaterial is ThinFilmMaterial) {
                CreateThinFilmMaterial(userMaterial as ThinFilmMaterial);
            }

            else if (userMaterial is GenericAxfMaterial) {
                CreateAxfMaterial(userMaterial as GenericAxfMaterial);
            }

            else if (userMaterial is GenericMdlMaterial) {
                CreateMdlMaterial(userMaterial as GenericMdlMaterial);
            }

            // Appends the template's file name to the Id. For example, Name "Steel" with a
            // template ending in glass.xml gives Id "Steel_glass".
            if (!string.IsNullOrEmpty(Data.XmlTemplatePath)) {
                Data.Id += "_" + Path.GetFileNameWithoutExtension(Data.XmlTemplatePath);
            }

            // Runs after every creator, so the final Transparency comes from CutoutOpacity and
            // TransparencyIsInverted.
            ApplyTransparency();
        }

        private void ApplyTextures() {
            // Transparency
            if (Material.Textures.TryGetValue(TextureChannel.Alpha, out var transpTexture)) {
                // An alpha texture that resolves to an image forces full transparency, marked
                // inverted. ApplyTransparency then uses CutoutOpacity directly instead of 1 minus
                // it.
                Data.TransparencyImage = GetImageData(transpTexture);
                if (Data.TransparencyImage != null) {
                    Data.Transparency = 1f;
                    Data.TransparencyIsInverted = true;
                }
            }

            // Colour
            if (Material.Textures.TryGetValue(TextureChannel.Diffuse, out var colorTexture)) {
                Data.DiffuseColorImage = GetImageData(colorTexture);
            }

            // Normal
            if (Material.Textures.TryGetValue(TextureChannel.Bump, out var bumpTexture)) {
                Data.BumpImage = GetImageData(bumpTexture);
                // A bump texture that is not a height map is treated as a normal map.
                Data.BumpIsNormal = !bumpTexture.IsHeightMap;
                Data.BumpIsDisplacement = bumpTexture.IsDisplacement;

                if (Data.BumpImage != null) {
                    var size = Data.BumpImage.UvScale;
                    // Displacement and normal maps have their multiplier halved. Height maps
                    // divide it by 10 times the larger UV tile factor. For example, a height map
                    // tiled 3 by 2 with multiplier 1 ends at 1 / 30, about 0.033.
                    Data.BumpImage.Multiplier /= Data.BumpIsDisplacement ? 2f : Data.BumpIsNormal ? 2f : 10f * Math.Max(size.X, size.Y);
                }
            }

            // Specular
            if (Material.Textures.TryGetValue(TextureChannel.Specular, out var reflectionTexture)) {
                Data.ReflectionColorImage = GetImageData(reflectionTexture);
            }

            if (Material.Textures.TryGetValue(TextureChannel.Anisotropy, out var anisoRotTexture)) {
                Data.ReflectionAnisotropyRotationImage = GetImageData(anisoRotTexture);
            }

            if (Material.Textures.TryGetValue(TextureChannel.Metallic, out var metalTexture)) {
                Data.ReflectionMetalnessImage = GetImageData(metalTexture);
            }

            if (Material.Textures.TryGetValue(TextureChannel.Roughness, out var roughTexture)) {
                Data.ReflectionRoughnessImage = GetImageData(roughTexture);
            }
        }

        private void ApplyTransparency() {
            // With CutoutOpacity 0.25, a material without an alpha texture gets Transparency 0.75,
            // while one with an inverted alpha texture gets 0.25.
            Data.Transparency = Data.TransparencyIsInverted ? CutoutOpacity : (1f - CutoutOpacity);
        }

        /// <summary>
        /// Returns null when the image store has no image for the texture or texturing is switched
        /// off. Callers must check for null before touching the result.
        /// </summary>
        private ImageData GetImageData(TextureData texture) {
            var operations = texture.Operations as TextureOperations;
            var image = Images.GetImage(texture.Texture);
            if (image == null || !operations.EnableTexturing) {
                return null;
            }
            // The multiplier is the amplification only when amplification is enabled, else 1. The
            // UV rotation is passed negated.
            return new ImageData {
                Id = texture.Texture,
                ImageLdr = image.LDRColorData,
                Width = (uint)image.Resolution.X,
                Height = (uint)image.Resolution.Y,
                Invert = true,
                Multiplier = operations.EnableAmplifyOperation ? operations.Amplification : 1f,
                EnableModulation = operations.EnableTextureModulation,
                UvScale = new Vector2(operations.TileS, operations.TileT),
                UvOffset = new Vector2(operations.ShiftS, operations.ShiftT),
                UvRotation = -operations.Rotation,
                UvMatrix = Matrix.FromViz(operations.UvMatrix).Transposed() // Strange, UvMatrix is column-major, but RPR needs row-major
            };
        }

        /// <summary>
        /// Returns the largest component from Color.Max, or 0 when it is below 1e-6, so that tiny
        /// colors count as off.
        /// </summary>
        private float GetColorWeight(Color color) {
            var ptMax = color.Max();
            return !(ptMax < 0.000001f) ? ptMax : 0f;
        }

        /// <summary>
        /// Scales the color so its largest component becomes 1. For example, (0.5, 0.25, 0) becomes
        /// (1, 0.5, 0), while near-black returns Black. Multiplying by GetColorWeight restores the
        /// original color.
        /// </summary>
        private Color GetWeightedColor(Color color) {
            var ptMax = color.Max();
            return !(ptMax < 0.000001f) ? color * (1f / ptMax) : Color.Black;
        }

        /// <summary>
        /// Normal-incidence Fresnel reflectance: an ior of 1.5 gives (-0.5 / 2.5)^2 = 0.04.
        /// </summary>
        private float GetReflectance(float ior) {
            return (float)Math.Pow((1f - ior) / (1f + ior), 2.0);
        }

        /// <summary>
        /// Joins the file name under the relative ProRender\materials folder and resolves it
        /// through IoUtilities.GetLocalPath.
        /// </summary>
        private string GetXmlMaterialPath(string fileName) {
            return IoUtilities.GetLocalPath(Path.Combine(MaterialsPath, fileName));
        }

        private void CreateDefaultMaterial() {
            Data.DiffuseWeight = 1f;
            // A fixed light grey-blue base color, passed through the same gamma inversion as the
            // source colors.
            Data.DiffuseColor = new Color(0.7098f, 0.7254f, 0.7804f, 1f).InvertGamma(2.2f);

            Data.ReflectionWeight = 1f * 0.8f;
            Data.ReflectionRoughness = 0.2f;

            ApplyTransparency();
        }

        private void CreateAnisotropicMaterial(AnisotropicMaterial material) {
            // Squares the eccentricity and inverts values at or below 1, so e is at least 1. The
            // anisotropy (e - 1) / e then lies in [0, 1). Eccentricity 0.5 and 2 both give e = 4
            // and anisotropy 0.75, while 1 gives 0.
            var eccentricity = material.Eccentricity * material.Eccentricity;
            if (eccentricity <= 1f) {
                eccentricity = 1f / eccentricity;
            }
            var anisotropy = (eccentricity - 1f) / eccentricity;

            Data.DiffuseColor = Color.FromViz(material.DiffuseColor).InvertGamma(2.2f);

            Data.ReflectionWeight = 1f;
            Data.ReflectionColor = Color.FromViz(material.ReflectionColor).InvertGamma(2.2f);
            Data.ReflectionIor = material.IndexOfRefraction;

            // Divides the rotation by 2π and negates it, so π/2 becomes -0.25.
            Data.ReflectionAnisotropyRotation = -material.AnisotropyRotation / (2f * (float)Math.PI);
            Data.ReflectionAnisotropy = anisotropy;
            Data.ReflectionRoughness = GetRoughness(material.Roughness * 2f);

            // Turns modulation off and sets the multiplier to -1, so the rotation texture carries
            // the same sign flip as the scalar rotation above.
            if (Data.ReflectionAnisotropyRotationImage != null) {
                Data.ReflectionAnisotropyRotationImage.EnableModulation = false;
                Data.ReflectionAnisotropyRotationImage.Multiplier = -1f;
            }
        }

        private void CreateColorMaterial(ColorMaterial material) {
            var color = Color.FromViz(material.Color).InvertGamma(2.2f);

            Data.DiffuseColor = color;

            // Emission takes its color from the diffuse color, scaled by the material intensity.
            Data.EmissionColorIsDiffuse = true;
            Data.EmissionWeight = 1f;
            Data.EmissionIntensity = material.Intensity;
            Data.EmissionIsDoubleSided = material.EmissiveFacing == EmissiveFacingEnum.Both;

            // Intensity strictly above 1 selects the emissive template. An intensity of exactly 1
            // or lower stays flat.
            if (material.Intensity > 1f) {
                Data.XmlTemplatePath = GetXmlMaterialPath("emissive.xml");
            } else {
                Data.XmlTemplatePath = GetXmlMaterialPath("flat.xml");
            }
        }

        private void CreateGlassMaterial(GlassMaterial material) {
            Data.DiffuseWeight = 0.0f;

            // Double-sided glass with thin surface disabled is incompatible with transparency, so we need to alter the way we treat the flag
            // Only do this when there is no transparency, because the transparency is important
            var twoSided = material.TwoSidedRendering && !Data.HasTransparency;

            // The HSV value is taken before gamma inversion, so the absorption-distance test below
            // uses the source color.
            var ior = material.IndexOfRefraction;
            var absColor = Color.FromViz(material.GlassColor);
            var hsv = absColor.ToHsv();
            absColor = absColor.InvertGamma(2.2f);

            Data.RefractionWeight = 1f;
            // Two-sided glass refracts white and tints through absorption, with caustics and SSS
            // on. Otherwise it becomes a thin tinted surface with white absorption.
            Data.RefractionColor = twoSided ? Color.White : absColor;
            // The thin-surface case ignores the real ior and uses 1 plus half the roughness, so
            // roughness 0.2 gives 1.1.
            Data.RefractionIor = twoSided ? ior : 1f + material.Roughness * 0.5f;
            Data.RefractionAbsoprtionColor = twoSided ? absColor.Clamp(0f, 0.99f) : Color.White;
            // A fully bright source color (HSV value 1 or more) gets at least 0.25. Otherwise
            // ColorDensity is used as given, floored at 0.
            Data.RefractionAbsoprtionDistance = Math.Max(hsv.v < 1f ? 0f : 0.25f, material.ColorDensity);
            Data.RefractionRoughness = material.Roughness;
            Data.RefractionIsThinSurface = !twoSided;
            Data.RefractionCaustics = twoSided;

            Data.SssWeight = twoSided ? 1f : 0f;

            Data.ReflectionWeight = 1f;
            Data.ReflectionColor = Color.FromViz(material.ReflectionColor).InvertGamma(2.2f);
            Data.ReflectionIor = ior;
            Data.ReflectionRoughness = material.Roughness;

            Data.XmlTemplatePath = GetXmlMaterialPath("glass.xml");
        }

        private void CreatePlasticMaterial(PlasticMaterial material) {
            var twoSided = material.TwoSidedRendering;

            // Diffuse
            var diff = Color.FromViz(material.DiffuseColor).InvertGamma(2.2f);
            Data.DiffuseWeight = 1f;
            Data.DiffuseColor = diff;
            Data.DiffuseRoughness = material.Roughness;

            // Back Scatter
            var backScatterColor = Color.FromViz(material.DiffuseTransmission).InvertGamma(2.2f);
            var backScatterWeight = GetColorWeight(backScatterColor);
            // Data.DiffuseWeight was just set to 1, so this Lerp is evaluated at t = 1 between the
            // full and half backscatter weight.
            Data.BackScatterWeight = Maths.Lerp(backScatterWeight, backScatterWeight / 2f, Data.DiffuseWeight);
            Data.BackScatterColor = GetWeightedColor(backScatterColor);

            // Refraction
            var transmissionColor = Color.FromViz(material.Transmission);
            // The weighted transmission color is taken before gamma inversion, but the
            // transmission weight below is taken after it.
            var transmissionColorWeighted = GetWeightedColor(transmissionColor);
            var hsv = transmissionColor.ToHsv();
            transmissionColor = transmissionColor.InvertGamma(2.2f);

            var diffWeight = Math.Max(GetColorWeight(diff), GetColorWeight(backScatterColor));
            var ior = material.IndexOfRefraction;
            var transmissionWeight = GetColorWeight(transmissionColor);

            // Refraction weight is (1 - strongest diffuse or backscatter weight)^4, clamped to [0,
            // 1], and 0 when there is no transmission. A diffuse weight of 0.5 gives 0.0625, and 0
            // gives 1.
            Data.RefractionWeight = transmissionWeight > 0f ? (float)Math.Pow(Maths.Clamp(1f - diffWeight, 0f, 1f), 4.0) : 0f;
            Data.RefractionColor = twoSided ? Color.White : transmissionColorWeighted;
            Data.RefractionAbsoprtionColor = twoSided ? transmissionColorWeighted.Clamp(0f, 0.99f) : Color.White;
            // A fully saturated color caps the density at 0.25, and a fully bright one floors it
            // at 0.25. For example, a bright unsaturated color with density 2 keeps 2, while a
            // bright saturated one gets 0.25.
            Data.RefractionAbsoprtionDistance = Math.Max(hsv.v < 1f ? 0f : 0.25f, Math.Min(hsv.s >= 1f ? 0.25f : Single.MaxValue, material.ColorDensity));
            Data.RefractionRoughness = material.Roughness;
            Data.RefractionIsThinSurface = !twoSided;
            Data.RefractionIor = twoSided ? ior : 1f + material.Roughness * 0.5f;
            Data.RefractionCaustics = twoSided;
            // SSS is only enabled for two-sided materials that actually refract.
            Data.SssWeight = twoSided && Data.RefractionWeight > 0f ? 1f : 0f;

            // Reflection
            var reflectionColor = Color.FromViz(material.ReflectionColor).InvertGamma(2.2f);
            // Reflection is split into a strength (brightest channel) and a normalized tint. Their
            // product equals the gamma-inverted reflection color.
            Data.ReflectionWeight = GetColorWeight(reflectionColor);
            Data.ReflectionColor = GetWeightedColor(reflectionColor);
            Data.ReflectionIor = ior;
            Data.ReflectionRoughness = material.Roughness;

            // Preserve the diffuse colour in white generic materials
            if (Data.DiffuseColorImage != null && !Data.DiffuseColorImage.EnableModulation) {
                // Replaces the diffuse color with a grey at the brightness of the original and
                // turns modulation on, so an unmodulated texture keeps that overall level.
                var value = GetColorWeight(diff);
                Data.DiffuseColor = new Color(value, value, value, 1f);
                Data.DiffuseColorImage.EnableModulation = true;
            }

            Data.XmlTemplatePath = GetXmlMaterialPath("generic.xml");
        }

        private void CreateMetalMaterial(MetalMaterial material) {
            // Metals get a black diffuse and full-strength reflection, with roughness remapped
            // through GetRoughness.
            Data.DiffuseColor = Color.Black;

            Data.ReflectionWeight = 1f;
            Data.ReflectionColor = Color.FromViz(material.ReflectionColor).InvertGamma(2.2f);
            Data.ReflectionIor = material.IndexOfRefraction;
            Data.ReflectionRoughness = GetRoughness(material.Roughness * 2f);
        }

        private void CreateMetallicPaintMaterial(MetallicPaintMaterial material) {
            Data.IsMetallicPaint = true;
            Data.EnableFlakes = material.EnableFlakes;
            Data.MetallicFlakeSize = material.MetalDistribution;
            Data.MetallicFlakeAngle = material.MetalFlakeAngleDistribution;

            Data.DiffuseColor = Color.FromViz(material.BaseColor).InvertGamma(2.2f);
            Data.EdgeColor = Color.FromViz(material.BaseEdgeColor).InvertGamma(2.2f);
            Data.EdgeBias = material.BaseEdgeBias;

            // The coat weight is doubled and the coat roughness is scaled by 2.5 before the
            // addition further down.
            Data.CoatingWeight = material.ClearCoat * 2f;
            Data.CoatingTint = Color.FromViz(material.ClearCoatColor).InvertGamma(2.2f);
            Data.CoatingRoughness = material.ClearcoatRoughness * 2.5f;
            Data.CoatingIor = 2f;

            // Metal coverage is scaled by 3 with flakes and by 1.5 without, so a coverage of 0.5
            // gives 1.5 or 0.75.
            Data.ReflectionWeight = material.EnableFlakes ? material.MetalCoverage * 3f : material.MetalCoverage * 1.5f;
            Data.ReflectionColor = Color.FromViz(material.MetalColor).InvertGamma(2.2f);
            Data.ReflectionIsMetallic = false;
            Data.ReflectionIor = 3f;

            var roughness = GetRoughness(material.MetalRoughness * 2f);
            Data.ReflectionRoughness = roughness;

            // Coating roughness becomes closer to it when the metal itself is close to mirror
            // This transforms the linear function on the slider into something closer to what the backend appears to do with it
            var t = (float)Math.Min(1.0, roughness / 0.75f);
            Data.CoatingRoughness += (float)Math.Pow(t, 8f);
        }

        private void CreateMatteMaterial(MatteMaterial material) {
            // Only the diffuse color is set. Every other field keeps the new MaterialData's value
            // or a texture set by ApplyTextures.
            Data.DiffuseColor = Color.FromViz(material.DiffuseColor).InvertGamma(2.2f);
        }

        /// <summary>
        /// Same mapping as CreatePlasticMaterial, except refraction uses InsideRoughness and
        /// emission is added from EmissiveColor.
        /// </summary>
        private void CreateGenericMaterial(GenericMaterial material) {
            var twoSided = material.TwoSidedRendering;

            // Diffuse
            var diff = Color.FromViz(material.DiffuseColor).InvertGamma(2.2f);
            Data.DiffuseWeight = 1f;
            Data.DiffuseColor = diff;
            Data.DiffuseRoughness = material.Roughness;

            // Back Scatter
            var backScatterColor = Color.FromViz(material.DiffuseTransmission).InvertGamma(2.2f);
            var backScatterWeight = GetColorWeight(backScatterColor);
            Data.BackScatterWeight = Maths.Lerp(backScatterWeight, backScatterWeight / 2f, Data.DiffuseWeight);
            Data.BackScatterColor = GetWeightedColor(backScatterColor);

            // Refraction
            var transmissionColor = Color.FromViz(material.Transmission);
            var transmissionColorWeighted = GetWeightedColor(transmissionColor);
            var hsv = transmissionColor.ToHsv();
            transmissionColor = transmissionColor.InvertGamma(2.2f);

            var diffWeight = Math.Max(GetColorWeight(diff), GetColorWeight(backScatterColor));
            var ior = material.IndexOfRefraction;
            var transmissionWeight = GetColorWeight(transmissionColor);

            Data.RefractionWeight = transmissionWeight > 0f ? (float)Math.Pow(Maths.Clamp(1f - diffWeight, 0f, 1f), 4.0) : 0f;
            Data.RefractionColor = twoSided ? Color.White : transmissionColorWeighted;
            Data.RefractionAbsoprtionColor = twoSided ? transmissionColorWeighted.Clamp(0f, 0.99f) : Color.White;
            Data.RefractionAbsoprtionDistance = Math.Max(hsv.v < 1f ? 0f : 0.25f, Math.Min(hsv.s >= 1f ? 0.25f : Single.MaxValue, material.ColorDensity));
            Data.RefractionRoughness = material.InsideRoughness;
            Data.RefractionIsThinSurface = !twoSided;
            // In the thin-surface case the ior is 1 plus half the inside roughness, not the
            // material ior.
            Data.RefractionIor = twoSided ? ior : 1f + material.InsideRoughness * 0.5f;
            Data.RefractionCaustics = twoSided;
            Data.SssWeight = twoSided && Data.RefractionWeight > 0f ? 1f : 0f;

            // Reflection
            var reflectionColor = Color.FromViz(material.ReflectionColor).InvertGamma(2.2f);
            Data.ReflectionWeight = GetColorWeight(reflectionColor);
            Data.ReflectionColor = GetWeightedColor(reflectionColor);
            Data.ReflectionIor = ior;
            Data.ReflectionRoughness = material.Roughness;

            // Emission
            var emissionColor = Color.FromViz(material.EmissiveColor).InvertGamma(2.2f);
            // Emission, like reflection, is split into strength and normalized tint.
            // EmissionColorIsDiffuse is cleared so the tint is used instead of the diffuse color.
            Data.EmissionWeight = GetColorWeight(emissionColor);
            Data.EmissionColor = GetWeightedColor(emissionColor);
            Data.EmissionColorIsDiffuse = false;

            // Preserve the diffuse colour in white generic materials
            if (Data.DiffuseColorImage != null && !Data.DiffuseColorImage.EnableModulation) {
                var value = GetColorWeight(diff);
                Data.DiffuseColor = new Color(value, value, value, 1f);
                Data.DiffuseColorImage.EnableModulation = true;
            }

            Data.XmlTemplatePath = GetXmlMaterialPath("generic.xml");
        }

        private void CreatePaintMaterial(PaintMaterial material) {
            Data.DiffuseColor = Color.FromViz(material.DiffuseColor).InvertGamma(2.2f);

            Data.ReflectionWeight = 1f;
            Data.ReflectionColor = Color.FromViz(material.ReflectionColor).InvertGamma(2.2f);
            Data.ReflectionIor = material.IndexOfRefraction;
            Data.ReflectionRoughness = GetRoughness(material.Roughness * 2f);

            // The clear coat amount is used directly, but its roughness goes through the same
            // doubled GetRoughness remap as the base reflection.
            Data.CoatingWeight = material.ClearCoat;
            Data.CoatingRoughness = GetRoughness(material.ClearcoatRoughness * 2f);
        }

        private void CreateBackscatterMaterial(BackscatterMaterial material) {
            // Same eccentricity-to-anisotropy mapping as CreateAnisotropicMaterial.
            var eccentricity = material.Eccentricity * material.Eccentricity;
            if (eccentricity <= 1f) {
                eccentricity = 1f / eccentricity;
            }
            var anisotropy = (eccentricity - 1f) / eccentricity;

            Data.DiffuseColor = Color.FromViz(material.DiffuseColor).InvertGamma(2.2f);

            Data.ReflectionWeight = 0.75f;
            Data.ReflectionColor = Color.FromViz(material.ReflectionColor).InvertGamma(2.2f);
            Data.ReflectionIor = material.IndexOfRefraction;

            Data.ReflectionAnisotropyRotation = -material.AnisotropyRotation / (2f * (float)Math.PI);
            Data.ReflectionAnisotropy = anisotropy;
            // The square root of the roughness is kept within [0.75, 1]. For example, 0.25 gives
            // sqrt 0.5 and is raised to 0.75, while 0.81 gives 0.9.
            Data.ReflectionRoughness = Maths.Clamp((float)Math.Sqrt(material.Roughness), 0.75f, 1f);

            Data.Transparency = Data.TransparencyImage == null ? 0f : 1f;

            Data.XmlTemplatePath = GetXmlMaterialPath("backscatter.xml");
        }

        private void CreateSubsurfaceMaterial(SubsurfaceMaterial material) {
            var absColor = Color.FromViz(material.Transmission);
            var hsv = absColor.ToHsv();
            absColor = absColor.InvertGamma(2.2f);
            var ior = material.IndexOfRefraction;
            // Same rule as glass: at least 0.25 for a fully bright source color, otherwise the
            // color density floored at 0.
            var absDist = Math.Max(hsv.v < 1f ? 0f : 0.25f, material.ColorDensity);

            Data.SssWeight = 1f;
            Data.SssIsMultiscatter = true;
            Data.SssScatterDirection = 0f;
            Data.SssScatterColor = absColor;
            Data.SssScatterDistance = material.ScatteringCoefficient;

            Data.RefractionIor = ior;
            Data.RefractionCaustics = true;
            Data.RefractionRoughness = material.Roughness;
            Data.RefractionAbsoprtionColor = absColor.Clamp(0f, 0.99f);
            // Scales the absorption distance by a blend between max(1, ScatteringCoefficient) and
            // 1, weighted by the absorption distance clamped to 1.
            Data.RefractionAbsoprtionDistance = absDist * Maths.Lerp(Math.Max(1f, material.ScatteringCoefficient), 1f, Math.Min(absDist, 1f));

            Data.ReflectionColor = Color.FromViz(material.ReflectionColor).InvertGamma(2.2f);
            Data.ReflectionIor = ior;
            Data.ReflectionRoughness = material.Roughness;

            Data.EmissionColorIsDiffuse = false;
            // Emission tint grows with the scattering coefficient divided by 25. It is blended by
            // the square root of twice the roughness.
            Data.EmissionColor = absColor * (material.ScatteringCoefficient / 25f) * Maths.Lerp(1f, 0f, (float)Math.Sqrt(material.Roughness * 2f));

            Data.XmlTemplatePath = GetXmlMaterialPath("sss.xml");
        }

        private void CreatePbrMaterial(PbrMaterial material) {
            // True when the PbrTwoSidedRendering flag is false. Every two-sided choice below
            // follows this local, not the flag.
            var twoSidedRendering = !material.PbrTwoSidedRendering;

            // Diffuse
            Data.DiffuseWeight = 1f;
            Data.DiffuseColor = Color.FromViz(material.DiffuseColor).InvertGamma(2.2f);

            // Specular
            Data.ReflectionColor = Color.FromViz(material.PbrSpecularColor).InvertGamma(2.2f);
            Data.ReflectionIor = material.PbrIor;
            Data.ReflectionRoughness = material.PbrRoughness;
            Data.ReflectionColorIsDiffuse = material.PbrMetallic > 0f;
            Data.ReflectionIsMetallic = material.Workflow == PbrMaterial.WorkflowEnum.MetallicRoughness;
            // With a metalness texture present the scalar is set to 1, so the texture alone drives
            // metalness.
            Data.ReflectionMetalness = Data.ReflectionMetalnessImage == null ? material.PbrMetallic : 1f;
            // In the metallic-roughness workflow the reflection weight equals the metalness.
            // Otherwise it is 1.
            Data.ReflectionWeight = Data.ReflectionIsMetallic ? Data.ReflectionMetalness : 1f;

            if (Data.ReflectionRoughnessImage != null) {
                // Outside the metallic workflow, the roughness texture has subtraction and color
                // inversion turned on.
                Data.ReflectionRoughnessImage.EnableSubtraction = !Data.ReflectionIsMetallic;
                Data.ReflectionRoughnessImage.InvertColor = !Data.ReflectionIsMetallic;
            }

            // Clearcoat
            var ccAmount = material.PbrClearcoatAmount;
            // The clear coat amount becomes a grey coating color with that value in each channel.
            Data.CoatingColor = new Color(ccAmount, ccAmount, ccAmount, 1f).InvertGamma(2.2f);
            Data.CoatingRoughness = material.PbrClearcoatRoughness;

            // Transparency
            Data.Transparency = Data.TransparencyImage == null ? 0f : 1f;

            // Refraction
            var transparencyColor = Color.FromViz(material.TransparencyColor);
            var hsv = transparencyColor.ToHsv();
            transparencyColor = transparencyColor.InvertGamma(2.2f);

            Data.RefractionWeight = material.PbrTransparency;
            Data.RefractionColor = twoSidedRendering ? Color.White : transparencyColor;
            Data.RefractionAbsoprtionColor = twoSidedRendering ? transparencyColor.Clamp(0f, 0.99f) : Color.White;
            Data.RefractionAbsoprtionDistance = Math.Max(hsv.v < 1f ? 0f : 0.25f, Math.Min(hsv.s >= 1f ? 0.25f : Single.MaxValue, material.PbrColorDensity));
            Data.RefractionIor = material.PbrIor;
            Data.RefractionCaustics = true;
            Data.RefractionIsThinSurface = !twoSidedRendering;
            Data.SssWeight = twoSidedRendering && material.PbrTransparency > 0f ? 1f : 0f;

            // Emission
            Data.EmissionColor = Color.FromViz(material.EmissiveColor).InvertGamma(2.2f);
            Data.EmissionIntensity = material.PbrIntensity;
            // Intensity is kept as is, while the weight is clamped to [0, 1], so intensity 3 gives
            // weight 1 and intensity 3.
            Data.EmissionWeight = Maths.Clamp(material.PbrIntensity, 0f, 1f);
            Data.EmissionColorIsDiffuse = false;

            Data.XmlTemplatePath = GetXmlMaterialPath("pbr.xml");
        }

        private void CreateThinFilmMaterial(ThinFilmMaterial material) {
            Data.DiffuseColor = Color.FromViz(material.GlassColor).InvertGamma(2.2f);

            Data.ReflectionWeight = 1f;
            Data.ReflectionColor = Color.FromViz(material.ReflectionColor).InvertGamma(2.2f);
            Data.ReflectionIor = material.IndexOfRefraction;
            Data.ReflectionRoughness = GetRoughness(material.Roughness * 2f);

            Data.RefractionWeight = 1f;
            // Refraction reuses the glass color set just above as diffuse.
            Data.RefractionColor = Data.DiffuseColor;
            Data.RefractionIsThinSurface = true;

            Data.IsThinFilm = true;
            Data.ThinFilmIor = material.FilmIndexOfRefraction;
            Data.ThinFilmThickness = material.FilmThickness;
            // A minimum thickness multiplier of 0.8 gives a variation of 0.2.
            Data.ThinFilmThicknessVariation = 1f - material.FilmThicknessMinMultiplier;
        }

        private void CreateMdlMaterial(GenericMdlMaterial material) {
            // Load the non-texture properties
            Data.DiffuseWeight = 1f;
            // Scalar values are written before the parameter loop so that a parameter applied
            // there can override them.
            Data.DiffuseColor = Color.FromViz(material.DiffuseColor).InvertGamma(2.2f);
            Data.DiffuseRoughness = material.Roughness;
            if (Data.DiffuseColorImage != null) {
                // The diffuse texture is exempt from gamma inversion.
                Data.DiffuseColorImage.InvertGamma = false;
            }

            Data.ReflectionColor = Color.FromViz(material.ReflectionColor).InvertGamma(2.2f);
            Data.ReflectionRoughness = material.SpecularRoughness;
            Data.ReflectionIor = material.IndexOfRefraction;

            Data.RefractionIor = material.IndexOfRefraction;
            Data.RefractionRoughness = material.Roughness;

            // Apply the texture parameters
            foreach (var parameter in material.MaterialParameterItemList) {
                parameter.Apply(Data);
            }

            // Runs after the parameters, so the final reflection roughness is remapped exactly
            // once, whether it came from SpecularRoughness or from a parameter.
            Data.ReflectionRoughness = GetRoughness(Data.ReflectionRoughness);
        }

        private void CreateAxfMaterial(GenericAxfMaterial material) {
            // Copy the file name to the MDL, as the backend expects 
            Data.FilePath = material.MdlFilePath;
            Data.FileType = MaterialFileType.Axf;

            // Load the texture parameters
            foreach (var parameter in material.MaterialParameterItemList) {
                // Each parameter is applied generically first. The exact, case-sensitive name
                // checks below then copy selected values into dedicated MaterialData fields as
                // well.
                parameter.Apply(Data);

                if (parameter.ParameterName == "enable_flakes") {
                    Data.EnableFlakes = parameter.GetBool();
                }

                if (parameter.ParameterName == "scale_u") {
                    Data.ScaleU = parameter.GetFloat();
                }

                if (parameter.ParameterName == "scale_v") {
                    Data.ScaleV = parameter.GetFloat();
                }

                if (parameter.ParameterName == "use_sample_size") {
                    Data.UseSampleSize = parameter.GetBool();
                }

                if (parameter.ParameterName == "sample_size_u") {
                    Data.SizeU = parameter.GetFloat();
                }

                if (parameter.ParameterName == "sample_size_v") {
                    Data.SizeV = parameter.GetFloat();
                }

                if (parameter.ParameterName == "flake_intensity_scale") {
                    Data.FlakesIntensity = parameter.GetFloat();
                }

                // Normal strength adjusts bump intensity
                if (parameter.ParameterName == "normal_texture_strength") {
                    Data.BumpStrength = parameter.GetFloat();
                }
            }
        }

        private void Changed() {
            // Only reached from UpdateMaterial, after every registered item has been told to
            // refresh.
            Events.Publish(new RprVizMaterialChanged(this));
        }
    }
}
