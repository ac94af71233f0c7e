namespace Daldarix.Exchange.Scene.Types.Materials
{
    using Daldarix.Exchange.Common.Types.Animatable;
    using Daldarix.Exchange.Common.Types;
    using System.Reflection;

    /// <summary>
    /// A glass carrying a thin film (such as a soap bubble or a coating) whose thickness and
    /// index of refraction give the iridescent colours.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class ThinFilmMaterialData : MaterialData
    {
        public AnimatableFloat4 GlassColor { get; set; }
        public AnimatableFloat IndexOfRefraction { get; set; }
        public AnimatableFloat Roughness { get; set; }
        public AnimatableFloat FilmIndexOfRefraction { get; set; }
        public AnimatableFloat FilmThickness { get; set; }
        public AnimatableFloat FilmThicknessNoiseScale { get; set; }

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
        /// Starts as smooth white glass (1.5) with a film of thickness 1500 and index 3.
        /// </summary>
        public ThinFilmMaterialData()
        {
            this.GlassColor = new AnimatableFloat4 { DefaultValue = new Float4(1, 1, 1, 1), ColorMode = AnimatableFloat4.ColorModes.Rgba };
            this.IndexOfRefraction = new AnimatableFloat { DefaultValue = 1.5f };
            this.Roughness = new AnimatableFloat { DefaultValue = 0 };
            this.FilmIndexOfRefraction = new AnimatableFloat { DefaultValue = 3 };
            this.FilmThickness = new AnimatableFloat { DefaultValue = 1500 };
            this.FilmThicknessNoiseScale = new AnimatableFloat { DefaultValue = 0.1f };
        }

        /// <summary>
        /// Copies the name, the eight texture slots an exporter fills for non-DsPBR materials and
        /// the static colour and values, without animation keys.
        /// </summary>
        public override MaterialData CloneWithoutAnimations()
        {
            return new ThinFilmMaterialData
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
                IndexOfRefraction = { DefaultValue = this.IndexOfRefraction.DefaultValue },
                Roughness = { DefaultValue = this.Roughness.DefaultValue },
                FilmIndexOfRefraction = { DefaultValue = this.FilmIndexOfRefraction.DefaultValue },
                FilmThickness = { DefaultValue = this.FilmThickness.DefaultValue },
                FilmThicknessNoiseScale = { DefaultValue = this.FilmThicknessNoiseScale.DefaultValue }
            };
        }
    }
}
