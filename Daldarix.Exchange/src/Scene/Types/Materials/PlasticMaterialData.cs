namespace Daldarix.Exchange.Scene.Types.Materials
{
    using Daldarix.Exchange.Common.Types.Animatable;
    using Daldarix.Exchange.Common.Types;
    using System.Reflection;

    /// <summary>
    /// A plastic: diffuse colour with a specular layer, plus light passing straight through
    /// (Transmission) or scattered inside (DiffuseTransmission).
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class PlasticMaterialData : MaterialData
    {
        public AnimatableFloat4 DiffuseColor { get; set; }
        public AnimatableFloat4 SpecularColor { get; set; }
        public AnimatableFloat4 Transmission { get; set; }
        public AnimatableFloat4 DiffuseTransmission { get; set; }
        public AnimatableFloat Roughness { get; set; }
        public AnimatableFloat Specularity { get; set; }
        public AnimatableFloat IndexOfRefraction { get; set; }
        public bool TwoSidedRendering { get; set; }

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
        /// Starts as an opaque mid-grey, slightly rough plastic with a near-white highlight and no
        /// transmission.
        /// </summary>
        public PlasticMaterialData()
        {
            this.DiffuseColor = new AnimatableFloat4 { DefaultValue = new Float4(.5f, .5f, .5f, 1), ColorMode = AnimatableFloat4.ColorModes.Rgba };
            this.SpecularColor = new AnimatableFloat4 { DefaultValue = new Float4(.9f, .9f, .9f, 1), ColorMode = AnimatableFloat4.ColorModes.Rgba };
            this.Transmission = new AnimatableFloat4 { DefaultValue = new Float4(0, 0, 0, 1), ColorMode = AnimatableFloat4.ColorModes.Rgba };
            this.DiffuseTransmission = new AnimatableFloat4 { DefaultValue = new Float4(0, 0, 0, 1), ColorMode = AnimatableFloat4.ColorModes.Rgba };
            this.Roughness = new AnimatableFloat { DefaultValue = 0.05f };
            this.Specularity = new AnimatableFloat { DefaultValue = 0.9f };
            this.IndexOfRefraction = new AnimatableFloat { DefaultValue = 1.5f };
            this.TwoSidedRendering = false;
        }

        /// <summary>
        /// Copies the name, the eight texture slots an exporter fills for non-DsPBR materials,
        /// each wrapper's DefaultValue (and ColorMode for colours) and the two-sided flag, without
        /// animation keys.
        /// </summary>
        public override MaterialData CloneWithoutAnimations()
        {
            return new PlasticMaterialData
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
                Transmission = { DefaultValue = this.Transmission.DefaultValue, ColorMode = this.Transmission.ColorMode },
                DiffuseTransmission = { DefaultValue = this.DiffuseTransmission.DefaultValue, ColorMode = this.DiffuseTransmission.ColorMode },
                Roughness = { DefaultValue = this.Roughness.DefaultValue },
                Specularity = { DefaultValue = this.Specularity.DefaultValue },
                IndexOfRefraction = { DefaultValue = this.IndexOfRefraction.DefaultValue },
                TwoSidedRendering = this.TwoSidedRendering
            };
        }
    }
}
