namespace Daldarix.Exchange.Scene.Types.Materials
{
    using Daldarix.Exchange.Common.Types.Animatable;
    using Daldarix.Exchange.Common.Types;
    using System.Reflection;

    /// <summary>
    /// A general surface with diffuse, specular and emissive colours, transparency with its own
    /// colour and density, and a subsurface (diffusion) colour.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class GenericMaterialData : MaterialData
    {
        public AnimatableFloat4 DiffuseColor { get; set; }
        public AnimatableFloat4 SpecularColor { get; set; }
        public AnimatableFloat4 EmissiveColor { get; set; }
        public AnimatableFloat4 TransparencyColor { get; set; }
        public AnimatableFloat4 DiffusionColor { get; set; }
        public AnimatableFloat Transparency { get; set; }
        public AnimatableFloat Roughness { get; set; }
        public AnimatableFloat IndexOfRefraction { get; set; }
        public AnimatableFloat AbbeNumber { get; set; }
        public AnimatableFloat ColorDensity { get; set; }
        public bool UseFresnelTransparency { get; set; }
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
        /// Every animatable member is created here, so callers can set DefaultValue on a new
        /// instance without assigning the wrapper first. Starts as an opaque mid-grey with a
        /// near-white specular colour and no emission, transparency or diffusion.
        /// </summary>
        public GenericMaterialData()
        {
            this.DiffuseColor = new AnimatableFloat4 { DefaultValue = new Float4(.5f, .5f, .5f, 1), ColorMode = AnimatableFloat4.ColorModes.Rgba };
            this.SpecularColor = new AnimatableFloat4 { DefaultValue = new Float4(.9f, .9f, .9f, 1), ColorMode = AnimatableFloat4.ColorModes.Rgba };
            this.EmissiveColor = new AnimatableFloat4 { DefaultValue = new Float4(0, 0, 0, 1), ColorMode = AnimatableFloat4.ColorModes.Rgba };
            this.TransparencyColor = new AnimatableFloat4 { DefaultValue = new Float4(0, 0, 0, 1), ColorMode = AnimatableFloat4.ColorModes.Rgba };
            this.DiffusionColor = new AnimatableFloat4 { DefaultValue = new Float4(0, 0, 0, 1), ColorMode = AnimatableFloat4.ColorModes.Rgba };
            this.Transparency = new AnimatableFloat { DefaultValue = 0 };
            this.Roughness = new AnimatableFloat { DefaultValue = 0.05f };
            this.IndexOfRefraction = new AnimatableFloat { DefaultValue = 1.5f };
            this.AbbeNumber = new AnimatableFloat { DefaultValue = 0 };
            this.ColorDensity = new AnimatableFloat { DefaultValue = 0.25f };
            this.UseFresnelTransparency = false;
            this.TwoSidedRendering = false;
        }

        /// <summary>
        /// Copies the name, the eight texture slots an exporter fills for non-DsPBR materials,
        /// each wrapper's DefaultValue (and ColorMode for colours) and both flags. Animation keys
        /// are not carried over. The nested initializers write into the wrappers the constructor
        /// created.
        /// </summary>
        public override MaterialData CloneWithoutAnimations()
        {
            return new GenericMaterialData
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
                TransparencyColor = { DefaultValue = this.TransparencyColor.DefaultValue, ColorMode = this.TransparencyColor.ColorMode },
                DiffusionColor = { DefaultValue = this.DiffusionColor.DefaultValue, ColorMode = this.DiffusionColor.ColorMode },
                Transparency = { DefaultValue = this.Transparency.DefaultValue },
                Roughness = { DefaultValue = this.Roughness.DefaultValue },
                IndexOfRefraction = { DefaultValue = this.IndexOfRefraction.DefaultValue },
                AbbeNumber = { DefaultValue = this.AbbeNumber.DefaultValue },
                ColorDensity = { DefaultValue = this.ColorDensity.DefaultValue },
                UseFresnelTransparency = this.UseFresnelTransparency,
                TwoSidedRendering = this.TwoSidedRendering
            };
        }
    }
}
