namespace Daldarix.Exchange.Scene.Types.Materials
{
    using Daldarix.Exchange.Common.Types.Animatable;
    using Daldarix.Exchange.Common.Types;
    using System.Reflection;

    /// <summary>
    /// A see-through "x-ray" look described by a single colour.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class XRayMaterialData : MaterialData
    {
        public AnimatableFloat4 Color { get; set; }

        /// <summary>
        /// Returns the Color instance itself, not a copy.
        /// </summary>
        public override AnimatableFloat4 DefaultColor
        {
            get
            {
                return this.Color;
            }
        }

        /// <summary>
        /// Starts opaque black in RGBA mode.
        /// </summary>
        public XRayMaterialData()
        {
            this.Color = new AnimatableFloat4 { DefaultValue = new Float4(0, 0, 0, 1), ColorMode = AnimatableFloat4.ColorModes.Rgba };
        }

        /// <summary>
        /// Copies the name, the eight texture slots an exporter fills for non-DsPBR materials and
        /// the static colour, without animation keys.
        /// </summary>
        public override MaterialData CloneWithoutAnimations()
        {
            return new XRayMaterialData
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

                Color = { DefaultValue = this.Color.DefaultValue, ColorMode = this.Color.ColorMode }
            };
        }
    }
}
