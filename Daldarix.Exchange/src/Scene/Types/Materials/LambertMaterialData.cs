namespace Daldarix.Exchange.Scene.Types.Materials
{
    using Daldarix.Exchange.Common.Types.Animatable;
    using Daldarix.Exchange.Common.Types;
    using System.Reflection;

    /// <summary>
    /// A diffuse-only surface as importers of Lambert shaders deliver it: diffuse, emissive and
    /// ambient colours plus a transparency value.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class LambertMaterialData : MaterialData
    {
        public AnimatableFloat4 DiffuseColor { get; set; }
        public AnimatableFloat4 EmissiveColor { get; set; }
        public AnimatableFloat4 AmbientColor { get; set; }
        public AnimatableFloat Transparency { get; set; }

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
        /// Starts as an opaque mid-grey with black emissive and ambient colours.
        /// </summary>
        public LambertMaterialData()
        {
            this.DiffuseColor = new AnimatableFloat4 { DefaultValue = new Float4(.5f, .5f, .5f, 1), ColorMode = AnimatableFloat4.ColorModes.Rgba };
            this.EmissiveColor = new AnimatableFloat4 { DefaultValue = new Float4(0, 0, 0, 1), ColorMode = AnimatableFloat4.ColorModes.Rgba };
            this.AmbientColor = new AnimatableFloat4 { DefaultValue = new Float4(0, 0, 0, 1), ColorMode = AnimatableFloat4.ColorModes.Rgba };
            this.Transparency = new AnimatableFloat { DefaultValue = 0 };
        }

        /// <summary>
        /// Copies the name, the eight texture slots an exporter fills for non-DsPBR materials and
        /// the static colours and transparency, without animation keys.
        /// </summary>
        public override MaterialData CloneWithoutAnimations()
        {
            return new LambertMaterialData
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
                EmissiveColor = { DefaultValue = this.EmissiveColor.DefaultValue, ColorMode = this.EmissiveColor.ColorMode },
                AmbientColor = { DefaultValue = this.AmbientColor.DefaultValue, ColorMode = this.AmbientColor.ColorMode },
                Transparency = { DefaultValue = this.Transparency.DefaultValue }
            };
        }
    }
}
