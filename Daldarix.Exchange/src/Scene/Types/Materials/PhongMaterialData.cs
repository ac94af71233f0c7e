namespace Daldarix.Exchange.Scene.Types.Materials
{
    using Daldarix.Exchange.Common.Types.Animatable;
    using Daldarix.Exchange.Common.Types;
    using System.Reflection;

    /// <summary>
    /// A classic Phong surface with diffuse, specular, emissive, ambient and reflection colours.
    /// Shininess runs from 0 (dull) to 1 (sharp highlight).
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class PhongMaterialData : MaterialData
    {
        public AnimatableFloat4 DiffuseColor { get; set; }
        public AnimatableFloat4 SpecularColor { get; set; }
        public AnimatableFloat4 EmissiveColor { get; set; }
        public AnimatableFloat4 AmbientColor { get; set; }
        public AnimatableFloat4 ReflectionColor { get; set; }
        public AnimatableFloat Transparency { get; set; }
        public AnimatableFloat Shininess { get; set; }

        /// <summary>
        /// Returns the DiffuseColor instance itself, not a copy.
        /// </summary>
        public override AnimatableFloat4 DefaultColor
        {
            get
            {
                return this.DiffuseColor;
            }
        }

        /// <summary>
        /// Starts as an opaque mid-grey without highlight, emission, ambient or reflection, so a
        /// new instance stands for a plain diffuse surface.
        /// </summary>
        public PhongMaterialData()
        {
            this.DiffuseColor = new AnimatableFloat4 { DefaultValue = new Float4(.5f, .5f, .5f, 1), ColorMode = AnimatableFloat4.ColorModes.Rgba };
            this.SpecularColor = new AnimatableFloat4 { DefaultValue = new Float4(0, 0, 0, 1), ColorMode = AnimatableFloat4.ColorModes.Rgba };
            this.EmissiveColor = new AnimatableFloat4 { DefaultValue = new Float4(0, 0, 0, 1), ColorMode = AnimatableFloat4.ColorModes.Rgba };
            this.AmbientColor = new AnimatableFloat4 { DefaultValue = new Float4(0, 0, 0, 1), ColorMode = AnimatableFloat4.ColorModes.Rgba };
            this.ReflectionColor = new AnimatableFloat4 { DefaultValue = new Float4(0, 0, 0, 1), ColorMode = AnimatableFloat4.ColorModes.Rgba };
            this.Transparency = new AnimatableFloat { DefaultValue = 0 };
            this.Shininess = new AnimatableFloat { DefaultValue = 0 };
        }

        /// <summary>
        /// Copies the name, the eight texture slots an exporter fills for non-DsPBR materials and
        /// the static colours and values, without animation keys.
        /// </summary>
        public override MaterialData CloneWithoutAnimations()
        {
            return new PhongMaterialData
            {
                Name = this.Name,
                DiffuseTextureData = this.DiffuseTextureData?.Clone(),
                SpecularTextureData = this.SpecularTextureData?.Clone(),
                BumpTextureData = this.BumpTextureData?.Clone(),
                TransparencyTextureData = this.TransparencyTextureData?.Clone(),
                AnisotropicTextureData = this.AnisotropicTextureData?.Clone(),
                MetallicTextureData = this.MetallicTextureData?.Clone(),
                RoughnessTextureData = this.RoughnessTextureData?.Clone(),
                EmissionTextureData = this.EmissionTextureData?.Clone(),

                DiffuseColor = { DefaultValue = this.DiffuseColor.DefaultValue, ColorMode = this.DiffuseColor.ColorMode },
                SpecularColor = { DefaultValue = this.SpecularColor.DefaultValue, ColorMode = this.SpecularColor.ColorMode },
                EmissiveColor = { DefaultValue = this.EmissiveColor.DefaultValue, ColorMode = this.EmissiveColor.ColorMode },
                AmbientColor = { DefaultValue = this.AmbientColor.DefaultValue, ColorMode = this.AmbientColor.ColorMode },
                ReflectionColor = { DefaultValue = this.ReflectionColor.DefaultValue, ColorMode = this.ReflectionColor.ColorMode },
                Transparency = { DefaultValue = this.Transparency.DefaultValue },
                Shininess = { DefaultValue = this.Shininess.DefaultValue }
            };
        }
    }
}
