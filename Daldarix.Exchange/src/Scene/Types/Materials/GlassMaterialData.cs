namespace Daldarix.Exchange.Scene.Types.Materials
{
    using Daldarix.Exchange.Common.Types.Animatable;
    using Daldarix.Exchange.Common.Types;
    using System.Reflection;

    /// <summary>
    /// A clear or tinted glass. IndexOfRefractionIn is the glass itself and IndexOfRefractionOut
    /// the medium around it.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class GlassMaterialData : MaterialData
    {
        public AnimatableFloat4 GlassColor { get; set; }
        public AnimatableFloat Roughness { get; set; }
        public AnimatableFloat IndexOfRefractionIn { get; set; }
        public AnimatableFloat IndexOfRefractionOut { get; set; }
        public AnimatableFloat ColorDensity { get; set; }
        public AnimatableFloat AbbeNumber { get; set; }
        public bool TwoSidedRendering { get; set; }

        /// <summary>
        /// Returns the GlassColor instance itself, not a copy.
        /// </summary>
        public override AnimatableFloat4 DefaultColor
        {
            get
            {
                return this.GlassColor;
            }
        }

        /// <summary>
        /// Starts as smooth, white, two-sided glass in air (1.5 inside, 1 outside) without
        /// dispersion.
        /// </summary>
        public GlassMaterialData()
        {
            this.GlassColor = new AnimatableFloat4 { DefaultValue = new Float4(1, 1, 1, 1), ColorMode = AnimatableFloat4.ColorModes.Rgba };
            this.Roughness = new AnimatableFloat { DefaultValue = 0 };
            this.IndexOfRefractionIn = new AnimatableFloat { DefaultValue = 1.5f };
            this.IndexOfRefractionOut = new AnimatableFloat { DefaultValue = 1 };
            this.ColorDensity = new AnimatableFloat { DefaultValue = 0.25f };
            this.AbbeNumber = new AnimatableFloat { DefaultValue = 0 };
            this.TwoSidedRendering = true;
        }

        /// <summary>
        /// Copies the name, the eight texture slots an exporter fills for non-DsPBR materials,
        /// each wrapper's DefaultValue (and the colour mode) and the two-sided flag, without
        /// animation keys.
        /// </summary>
        public override MaterialData CloneWithoutAnimations()
        {
            return new GlassMaterialData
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

                GlassColor = { DefaultValue = this.GlassColor.DefaultValue, ColorMode = this.GlassColor.ColorMode },
                Roughness = { DefaultValue = this.Roughness.DefaultValue },
                IndexOfRefractionIn = { DefaultValue = this.IndexOfRefractionIn.DefaultValue },
                IndexOfRefractionOut = { DefaultValue = this.IndexOfRefractionOut.DefaultValue },
                ColorDensity = { DefaultValue = this.ColorDensity.DefaultValue },
                AbbeNumber = { DefaultValue = this.AbbeNumber.DefaultValue },
                TwoSidedRendering = this.TwoSidedRendering
            };
        }
    }
}
