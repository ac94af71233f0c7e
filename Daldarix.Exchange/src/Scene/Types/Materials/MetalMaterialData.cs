namespace Daldarix.Exchange.Scene.Types.Materials
{
    using Daldarix.Exchange.Common.Types.Animatable;
    using Daldarix.Exchange.Common.Types;
    using System.Reflection;

    /// <summary>
    /// A bare metal. Its colour is carried by SpecularColor, since a metal has no diffuse part.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class MetalMaterialData : MaterialData
    {
        public AnimatableFloat4 SpecularColor { get; set; }
        public AnimatableFloat Roughness { get; set; }
        public AnimatableFloat IndexOfRefraction { get; set; }

        /// <summary>
        /// Returns the SpecularColor instance itself, not a copy.
        /// </summary>
        public override AnimatableFloat4 DefaultColor
        {
            get
            {
                return this.SpecularColor;
            }
        }

        /// <summary>
        /// Starts as a light grey, slightly rough metal. The index of refraction is the same
        /// value the anisotropic material starts with.
        /// </summary>
        public MetalMaterialData()
        {
            this.SpecularColor = new AnimatableFloat4 { DefaultValue = new Float4(.6f, .6f, .6f, 1), ColorMode = AnimatableFloat4.ColorModes.Rgba };
            this.Roughness = new AnimatableFloat { DefaultValue = 0.05f };
            this.IndexOfRefraction = new AnimatableFloat { DefaultValue = 17.94427f };
        }

        /// <summary>
        /// Copies the name, the eight texture slots an exporter fills for non-DsPBR materials and
        /// the static colour and values, without animation keys.
        /// </summary>
        public override MaterialData CloneWithoutAnimations()
        {
            return new MetalMaterialData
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

                SpecularColor = { DefaultValue = this.SpecularColor.DefaultValue, ColorMode = this.SpecularColor.ColorMode },
                Roughness = { DefaultValue = this.Roughness.DefaultValue },
                IndexOfRefraction = { DefaultValue = this.IndexOfRefraction.DefaultValue }
            };
        }
    }
}
